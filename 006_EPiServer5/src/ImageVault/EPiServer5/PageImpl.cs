/*
 * EPiServer 5 implementation of the IPage interface that ImageStore uses to learn about CMS pages.
 * Used-image records carry a page identity string, which parsePageIdentity turns into a
 * PageReference of page id and work id. GetPageNoAccess loads that page and retries without an
 * access check when the current user is denied. On top of this the class reports whether a page is
 * gone or is a system page, and formats where an image is used as HTML or plain text. It also
 * orders usage lists by status and resolves page URLs, page names and hosted files.
 */
using System.Collections.Generic;
using System;
using System.Web.Hosting;
using EPiServer;
using EPiServer.Core;
using EPiServer.Editor;
using EPiServer.Security;
using EPiServer.Web.Hosting;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using log4net;

/// <summary>
/// The ImageVault namespace contains the EPiServer Element/Page interface
/// </summary>
namespace ImageVault.EPiServer5
{
    public class PageImpl : IPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (PageImpl));

        #region IPage Members

        /// <summary>
        /// Determine if a page is deleted.
        /// </summary>
        /// <param name="pageIdentity">type: string </param>
        /// <returns>Type: boolean </returns>
        public bool IsPageDeleted(string pageIdentity)
        {
            // Fetch Nummeric ID
            PageReference ur = parsePageIdentity(pageIdentity);
            // Fetch Page
            PageData currentPage = null;
            // Any exception while loading counts as deleted, and so does a null page. A malformed
            // identity still throws from the parse above.
            try
            {
                currentPage = GetPageNoAccess(ur);
            }
            catch
            {
                return true;
            }
            return (currentPage == null);
        }

        public bool IsSystemPage(string pageIdentity)
        {
            // Matched exactly against PageTypeName with List.Contains, so the comparison is
            // case-sensitive.
            var systemPageNames = new List<string> {"SysRoot", "SysRecycleBin"};
            // Fetch Nummeric ID
            PageReference ur = parsePageIdentity(pageIdentity);
            // Fetch Page
            PageData currentPage;
            try
            {
                currentPage = GetPageNoAccess(ur);
            }
            catch
            {
                // A page that cannot be loaded is reported as not a system page.
                return false;
            }

            return systemPageNames.Contains(currentPage.PageTypeName);
        }

        /// <summary>
        /// Returns the usage info of a used image
        /// </summary>
        /// <param name="image">type: ImageStoreNET.Classes.Data.UsedImage </param>
        /// <param name="asHtml">type: boolean</param>
        /// <returns>Type: string </returns>
        public string GetParsedUsageInfo(UsedImage image, bool asHtml)
        {
            string returnValue = "";
            string siteId = ImageStoreNET.Classes.Data.DataFactory.Instance.SitePrefix;

            // This prefix check is an ordinal, case-sensitive string comparison, unlike the
            // case-insensitive one in SortUsedImages.
            if (siteId != image.SitePrefix)
            {
                // International page starts with "http", no need to show status
                if (image.PageIdentity.ToLower().StartsWith("http"))
                {
                    // Identities that start with "http", matched case-insensitively through
                    // ToLower, are shown either as a link opening in a new window or as the bare
                    // URL.
                    if (asHtml)
                    {
                        return "<a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(image.PageIdentity) + "\" target=\"_blank\" >" +
                               System.Web.HttpUtility.HtmlEncode(image.PageIdentity) + "</a>";
                    }
                    return image.PageIdentity + "\n";
                }

                if (asHtml)
                {
                    // Any other identity from another site cannot be resolved locally, so only the
                    // site prefix and the raw identity in brackets are shown.
                    return System.Web.HttpUtility.HtmlEncode(image.SitePrefix) + "???? [" +
                           System.Web.HttpUtility.HtmlEncode(image.PageIdentity) + "]";
                }
                return image.SitePrefix + "???? [" + image.PageIdentity + "]\n";
            }

            // Fetch Nummeric ID
            PageReference ur = parsePageIdentity(image.PageIdentity);
            // Fetch Page
            PageData currentPage = GetPageNoAccess(ur);
            if (asHtml)
            {
                // For page id 42 and work id 3, this builds a link to the edit URL with ?id=42_3
                // around the encoded page name, followed by "[42-3] ".
                returnValue +=
                    "<a href='" + ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.EditUrl() + "/?id=" + ur.ID + "_" + ur.WorkID +
                    "' target=\"_IS_POPUP_EDIT\">" + System.Web.HttpUtility.HtmlEncode(currentPage.PageName) + "</a> [" + ur.ID + "-" + ur.WorkID + "] ";
                // Display icon (waste bin)
                // Display icon (not published)
                string status = GetFileStatus(image);
                // Deleted pages get the waste-basket icon. Pages whose translated status matches
                // previously published or rejected get the unpublished icon. All others get their
                // link shown in bold.
                if (currentPage.IsDeleted)
                {
                    returnValue +=
                        "<img src=\"/App_Themes/Default/Images/ExplorerTree/PageTree/FullWasteBasket.gif\" alt=\"" +
                        TranslateClass.Translate("/pagetypes/pagetype[@name='SysRecycleBin']/name") + "\">";
                }
                else if (status == TranslateClass.Translate("/versionstatus/previouslypublished") ||
                         status == TranslateClass.Translate("/versionstatus/rejected"))
                {
                    returnValue += "<img src=\"/App_Themes/Default/Images/ExplorerTree/PageTree/Unpublished.gif\" alt=\"" +
                                   status + "\">";
                }
                else
                {
                    // Inserting the closing bold tag before the bracket makes the link bold and
                    // leaves the "[id-workid]" suffix plain.
                    returnValue = "<b>" + returnValue.Replace("[", "</b>[");
                }
            }
            else
            {
                // Plain-text form: page name, translated status and the reference, e.g. "Start (
                // status [ 42-3 ] )" plus a newline. A recycle-bin or previously-published note is
                // inserted before the closing parenthesis.
                returnValue += currentPage.PageName + " ( " + GetFileStatus(image) + " [ " + ur.ID + "-" + ur.WorkID +
                               " ]";
                if (currentPage.IsDeleted)
                {
                    returnValue += " " + TranslateClass.Translate("/pagetypes/pagetype[@name='SysRecycleBin']/name");
                }
                else if (GetFileStatus(image) == TranslateClass.Translate("/versionstatus/previouslypublished"))
                {
                    returnValue += " " + TranslateClass.Translate("/versionstatus/previouslypublished");
                }
                returnValue += " )\n";
            }
            return returnValue;
        }

        /// <summary>
        /// Sort used images
        /// </summary>
        /// <param name="list">type: ImageStoreNET.Classes.Data.UsedImageList</param>
        /// <returns>Type: ImageStoreNET.Classes.Data.UsedImageList sorted </returns>
        public UsedImageList SortUsedImages(UsedImageList list)
        {
            // Splits the list into three buckets and concatenates them. First come images on other
            // sites, on pages that could not be examined, and on pages in any other work status.
            // Next come previously published or rejected pages, and last pages in the recycle bin.
            // Within each bucket the input order is kept.
            var inAlias = new UsedImageList();
            var inPublish = new UsedImageList();
            var inRecycle = new UsedImageList();
            string siteId = ImageStoreNET.Classes.Data.DataFactory.Instance.SitePrefix;

            PageData currentPage;
            PropertyData propertyData;
            VersionStatus currentVersion;
            foreach (UsedImage usedImage in list)
            {
                // Site prefixes are compared ignoring case under the current culture.
                if (!string.Equals(siteId, usedImage.SitePrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Image used on another site
                    inAlias.Add(usedImage);
                }
                else
                {
                    try
                    {
                        // Fetch Nummeric ID
                        PageReference ur = parsePageIdentity(usedImage.PageIdentity);
                        // Fetch Page
                        currentPage = GetPageNoAccess(ur);
                        // Deleted pages are put in their bucket before the work status is read.
                        if (currentPage.IsDeleted)
                        {
                            inRecycle.Add(usedImage);
                            continue;
                        }

                        // A missing PageWorkStatus property or a non-VersionStatus value throws
                        // here. The catch logs it and puts the image in the first bucket.
                        propertyData = currentPage.Property["PageWorkStatus"];
                        currentVersion = (VersionStatus)propertyData.Value;
                    }
                    catch (Exception e)
                    {
                        Log.Error(
                            String.Format("Error parsing used image {0} with pageIdentity {1}. Current site prefix: {2} image prefix: {3}",
                                          usedImage.UsedImageId, usedImage.PageIdentity, siteId, usedImage.SitePrefix),
                            e);
                        inAlias.Add(usedImage);
                        continue;
                    }

                    if (currentVersion == VersionStatus.PreviouslyPublished ||
                        currentVersion == VersionStatus.Rejected)
                    {
                        inPublish.Add(usedImage);
                    }
                    else
                    {
                        inAlias.Add(usedImage);
                    }
                }
            }

            // Append lists together in new order
            var orderedList = new UsedImageList();
            orderedList.AddRange(inAlias);
            orderedList.AddRange(inPublish);
            orderedList.AddRange(inRecycle);

            return orderedList;
        }

        /// <summary>
        /// Returns the PageLinkUrl
        /// </summary>
        /// <param name="pageId">int</param>
        /// <param name="lang">string</param>
        /// <returns>string</returns>
        public string GetPageUrl(int pageId, string lang)
        {
            // Uses the regular GetPage, so unlike GetPageNoAccess an access denial propagates. The
            // URL is the string form of the PageLinkURL property.
            PageReference pr = new PageReference(pageId);
            PageData pageData = EPiServer.DataFactory.Instance.GetPage(pr);
            return pageData.Property["PageLinkURL"].ToString();
        }

        /// <summary>
        /// Returns the PageLinkUrl
        /// </summary>
        /// <param name="pageId">string</param>
        /// <param name="lang">string</param>
        /// <returns>string</returns>
        public string GetPageUrl(string pageId, string lang)
        {
            // Same as the int overload, with the id parsed by the PageReference string
            // constructor.
            PageReference pr = new PageReference(pageId);
            PageData pageData = EPiServer.DataFactory.Instance.GetPage(pr);
            return pageData.Property["PageLinkURL"].ToString();
        }

        public bool UnifiedFileExists(string url)
        {
            if (String.IsNullOrEmpty(url))
                return false;

            // True only when the virtual path provider returns a UnifiedFile; other file types and
            // null both report false.
            if (HostingEnvironment.VirtualPathProvider.GetFile(url) is UnifiedFile)
            {
                Log.Debug("UnifiedFile " + url + " exists.");
                return true;
            }

            Log.Debug("UnifiedFile " + url + " doesn't exist.");
            return false;
        }

        public string GetPageNameFromUrl(string url)
        {
            PageReference pageRef = PageReference.ParseUrl(url);
            // Only a parsed reference with a positive page id is looked up; anything else returns
            // null.
            if (pageRef.IsValue() && pageRef.ID > 0)
            {
                PageData pageData = EPiServer.DataFactory.Instance.GetPage(pageRef);
                if (pageData != null)
                {
                    return pageData.PageName;
                }
            }
            return null;
        }

        public int GetPageIdFromUrl(string url)
        {
            PageReference pageRef = PageReference.ParseUrl(url);
            // -1 signals that the URL does not resolve to a positive page id.
            if (pageRef.IsValue() && pageRef.ID > 0)
            {
                return pageRef.ID;
            }
            return -1;
        }
        #endregion

        /// <summary>
        /// Converts a pageIdentity string to a page reference
        /// </summary>
        /// <param name="pageIdentity">type: string </param>
        /// <returns>type: EPiServer.Core.PageReference </returns>
        private PageReference parsePageIdentity(string pageIdentity)
        {
            // Fetch Nummeric ID
            string[] temp = pageIdentity.Split('&');
            // The identity holds two '&'-separated name=value pairs, and only their positions
            // matter: "x=42&y=3" becomes page 42, work id 3. Fewer than two pairs, a missing '='
            // or non-numeric values throw.
            int id1 = int.Parse(temp[0].Split('=')[1]);
            int id2 = int.Parse(temp[1].Split('=')[1]);
            return new PageReference(id1, id2);
        }

        /// <summary>
        /// Retrieves the file status of a used image.
        /// </summary>
        /// <param name="image">type: object</param>
        /// <returns>Type: string </returns>
        private string GetFileStatus(object image)
        {
            if (image is ImageStoreNET.Classes.Data.UsedImage)
            {
                try
                {
                    ImageStoreNET.Classes.Data.UsedImage im = image as ImageStoreNET.Classes.Data.UsedImage;
                    if (im != null)
                    {
                        // Fetch Nummeric ID
                        PageReference ur = parsePageIdentity(im.PageIdentity);
                        // Fetch Page
                        PageData currentPage = GetPageNoAccess(ur);
                        PropertyData propertyData = currentPage.Property["PageWorkStatus"];
                        if (propertyData != null)
                        {
                            VersionStatus currentVersion = (VersionStatus) propertyData.Value;
                            // The status key is the lowercased enum name, e.g. PreviouslyPublished
                            // becomes /versionstatus/previouslypublished, which is the text
                            // GetParsedUsageInfo compares against.
                            return TranslateClass.Translate("/versionstatus/" + currentVersion.ToString().ToLower());
                        }
                    }
                }
                catch
                {
                }
            }

            // Any failure, a missing status property, or an argument that is not a UsedImage
            // yields an empty string.
            return "";
        }

        private PageData GetPageNoAccess(PageReference pr)
        {
            PageData currentPage = null;
            // Tries with the current user's rights and, only on AccessDeniedException, reloads
            // requiring only AccessLevel.NoAccess. Other exceptions propagate to the caller.
            try
            {
                currentPage = EPiServer.DataFactory.Instance.GetPage(pr);
            }
            catch (AccessDeniedException)
            {
                currentPage = EPiServer.DataFactory.Instance.GetPage(pr, AccessLevel.NoAccess);
            }
            return currentPage;
        }

        public string GetFileManagerBrowserUrl(string pageId, string folderId, string parentId)
        {
            PageReference page = new PageReference(pageId);
            PageReference parent = new PageReference(parentId);
            // An empty folderId is passed as 0; a non-numeric one throws from int.Parse.
            return HtmlEditor.GetFileManagerBrowserUrl(page, parent, String.IsNullOrEmpty(folderId) ? 0 : int.Parse(folderId));
        }
    }
}
