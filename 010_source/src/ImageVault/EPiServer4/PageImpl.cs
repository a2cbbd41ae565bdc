/*
 * Implements IPage for EPiServer 4. It saves and reads pages through EPDataFactory, reads the
 * current page of a web page that must be a PageBase, and resolves ImageVault files through
 * IVDataFactory. The usage methods take a page identity query string, and ParsePageIdentity turns
 * it into a PageReference. IsPageDeleted and IsSystemPage build on GetPageNoAccess, and
 * SortUsedImages builds on both.
 */
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAccess;
using static EPiServer.Global;
using EPiServer.Security;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes;
using PageData=EPiServer.Core.PageData;

namespace ImageVault.EPiServer4
{
    public class PageImpl : IPage
    {
        public void SavePageNoAccess(PageData pd)
        {
            // Saves with AccessControlList.NoAccess as the access level, the same level
            // GetPageNoAccess reads with.
            EPDataFactory.Save(pd, SaveAction.Save, AccessControlList.NoAccess);
        }

        public PageData GetPageNoAccess(PageReference pr)
        {
            return EPDataFactory.GetPage(pr, AccessControlList.NoAccess);
        }

        public int GetCurrentPageId(System.Web.UI.Page page)
        {
            // The cast throws InvalidCastException when the page is not an EPiServer PageBase. The
            // same holds for the other methods that take a page.
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;

            return pageData.PageLink.ID;
        }

        public int GetWorkPageId(System.Web.UI.Page page)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;

            return pageData.WorkPageID;
        }

        public int GetIntValue(System.Web.UI.Page page, string property)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;
            // The 'as' yields null when the property is missing or is not a PropertyNumber, so
            // such cases and a null value all return 0.
            PropertyNumber val = pageData.Property[property] as PropertyNumber;

            if (val != null && val.Value != null)
            {
                return (int)val.Value;
            }

            return 0;
        }

        public int GetPageDefinitionID(System.Web.UI.Page page, string property)
        {
            PageBase currentPage = (PageBase)page;
            PageData pageData = currentPage.CurrentPage;
            PropertyNumber val = pageData.Property[property] as PropertyNumber;

            // Returns 0 when the property is missing or is not a PropertyNumber.
            return val==null?0:val.PageDefinitionID;


        }


        public string GetAlbumAndName(int fileId)
        {
            // Reads the file while ignoring access rights. For example, album "Photos", title
            // "Sea" and id 12 give "Photos/Sea [12]". A missing file gives null.
            IVFileData fileData = IVDataFactory.GetFile(fileId, ImageStoreNET.Developer.Security.IVAccessLevel.IgnoreAccess);

            if(fileData != null)
            {
                return fileData.AlbumName + "/" + fileData.Title + " [" + fileData.Id + "]";
            }
            return null;
        }

        public bool IsPageDeleted(string pageIdentity)
        {
            try
            {
                // A page counts as deleted when the lookup returns null or throws
                // PageNotFoundException. Other exceptions, such as a parse failure in
                // ParsePageIdentity, propagate.
                return GetPageNoAccess(ParsePageIdentity(pageIdentity)) == null;
            }
            catch (PageNotFoundException)
            {
                return true;
            }
        }

        public bool IsSystemPage(string pageIdentity)
        {
            try
            {
                string pageTypeName = GetPageNoAccess(ParsePageIdentity(pageIdentity)).PageTypeName;
                // A page that cannot be found counts as not a system page.
                return pageTypeName == "SysRoot" || pageTypeName == "SysRecycleBin";
            }
            catch (PageNotFoundException)
            {
                return false;
            }
        }

        public string GetParsedUsageInfo(ImageStoreNET.Classes.Data.UsedImage image, bool asHtml)
        {
            PageReference pr = ParsePageIdentity(image.PageIdentity);
            PageData pd = GetPageNoAccess(pr);
            // The translation key is "/versionstatus/" plus the lower-cased status name, with the
            // plain status name as the fallback text.
            string status = TranslateClass.Translate("/versionstatus/" + pd.Status.ToString().ToLower(), pd.Status.ToString());
            if (asHtml)
            {
                // The edit link carries the id as "ID_WorkID". For example, page 5 with work id 2
                // gives "?id=5_2" and "[5-2]". The page name and the status are HTML-encoded,
                // while the plain text form below ends with a newline.
                return "<a href='" + EPConfig.EditUrl + "?id=" + pr.ID + "_" + pr.WorkID + "' target=\"_IS_POPUP_EDIT\">" + System.Web.HttpUtility.HtmlEncode(pd.PageName) + "</a> [" + pr.ID + "-" + pr.WorkID + "] " + System.Web.HttpUtility.HtmlEncode(status);
            }
            return pd.PageName + " ( " + status + " [ " + pr.ID + "-" + pr.WorkID + " ] )\n";
        }

        public ImageStoreNET.Classes.Data.UsedImageList SortUsedImages(ImageStoreNET.Classes.Data.UsedImageList list)
        {
            ImageStoreNET.Classes.Data.UsedImageList current = new ImageStoreNET.Classes.Data.UsedImageList();
            ImageStoreNET.Classes.Data.UsedImageList old = new ImageStoreNET.Classes.Data.UsedImageList();
            foreach (ImageStoreNET.Classes.Data.UsedImage image in list)
            {
                // Images from this site whose page exists and is PreviouslyPublished are moved to
                // the end, and all others keep their relative order at the front. The order of the
                // tests matters: the site check avoids lookups for pages of other sites, and
                // IsPageDeleted runs first so the status read never sees a missing page.
                if (image.SitePrefix == ImageStoreNET.Classes.Data.DataFactory.Instance.SitePrefix && !IsPageDeleted(image.PageIdentity) && GetPageNoAccess(ParsePageIdentity(image.PageIdentity)).Status == VersionStatus.PreviouslyPublished)
                    old.Add(image);
                else
                    current.Add(image);
            }
            current.AddRange(old);
            return current;
        }

        public string GetPageUrl(int pageId, string lang)
        {
            return EPDataFactory.GetPage(new PageReference(pageId)).LinkURL;
        }

        public string GetPageUrl(string pageId, string lang)
        {
            return EPDataFactory.GetPage(PageReference.Parse(pageId)).LinkURL;
        }

        public bool UnifiedFileExists(string url)
        {
            return EPiServer.FileSystem.UnifiedFileSystem.GetFile(url, AccessLevel.NoAccess) != null;
        }

        public string GetPageNameFromUrl(string url)
        {
            PageReference pr = PageReference.ParseUrl(url);
            // A URL that does not resolve to a page gives null instead of a name.
            return pr.IsValue() ? EPDataFactory.GetPage(pr).PageName : null;
        }

        public int GetPageIdFromUrl(string url)
        {
            PageReference pr = PageReference.ParseUrl(url);
            // A URL that does not resolve to a page gives -1.
            return pr.IsValue() ? pr.ID : -1;
        }

        public string GetFileManagerBrowserUrl(string pageID, string folderID, string parentID)
        {
            // A null or empty folderID becomes folder 0, and any other value must parse as an int.
            return EPiServer.Editor.HtmlEditor.GetFileManagerBrowserUrl(PageReference.Parse(pageID), PageReference.Parse(parentID), string.IsNullOrEmpty(folderID) ? 0 : int.Parse(folderID));
        }

        // pageIdentity is "id=[page id]&workid=[work page id]&pagedefinitionid=[property id]" (UsedImage.GetPageIdentity)
        private static PageReference ParsePageIdentity(string pageIdentity)
        {
            // For example, "id=12&workid=3&pagedefinitionid=7" gives PageReference(12, 3). A
            // missing workid becomes 0, while a missing id makes int.Parse throw.
            System.Collections.Specialized.NameValueCollection values = System.Web.HttpUtility.ParseQueryString(pageIdentity);
            return new PageReference(int.Parse(values["id"]), int.Parse(values["workid"] ?? "0"));
        }
    }
}
