/*
 * Serves the album administration screen through script-callable web methods. Each public method
 * first runs the inherited ValidateAuthenticationAndRequest, then either builds an HTML fragment
 * for the browser to insert or changes albums through the DataFactory singleton. Album editing
 * starts in GetAlbumAdminHtml, whose form values come back as '#'-separated strings to SaveAlbum
 * and SaveAlbumInner; those can also push metadata and conversion-format choices down the
 * child-album tree. Permission rights are rendered by GetSecuritySettingsHtml and parsed back by
 * CreateAlbumRightsList, so the "type=...:NAME=..." checkbox names must stay in step between them.
 * View rights go through AlbumViewRightsProvider, and most security changes end with
 * NotifyListeners so that dependants see the update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Services;
using ImageVault.Models;
using ImageVault.Providers;
using log4net;
using IdentityType = ImageVault.IdentityType;
using IS_AlbumIdentityConversionFormatsViewRight = ImageVault.Models.IS_AlbumIdentityConversionFormatsViewRight;
using IS_AlbumIdentityViewRight = ImageVault.Models.IS_AlbumIdentityViewRight;
using StringUtil = Se.AlteTec.StringUtil;

namespace ImageStoreNET.WS.Ajax
{
    /// <summary>
    /// Script-callable ASMX service. The ScriptService attribute lets browser script call the
    /// WebMethod members below and get their response objects back serialized, so each method
    /// returns plain data (HTML plus ids) rather than a page.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Web.Script.Services.ScriptService]
    public class AjaxAlbumAdmin : AjaxAdminBaseService
    {
        /// <summary>
        /// One logger shared by all instances. Nearly every call checks IsDebugEnabled or
        /// IsErrorEnabled first, so the message strings are only built when that level is switched
        /// on.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (AjaxAlbumAdmin));

        /// <summary>
        /// Returns the edit form for an existing album. NewAlbum uses the same builder with
        /// newAlbum set to true.
        /// </summary>
        [WebMethod]
        public AlbumAjaxResponse ShowAlbumAdmin(int albumId, string clientId)
        {
            ValidateAuthenticationAndRequest();
            return GetAlbumAdminHtml(albumId, clientId);
        }

        [WebMethod]
        public AjaxResponse ShowAlbumRights(int albumId, string clientId)
        {
            ValidateAuthenticationAndRequest();
            // The rights editor is plain HTML; AjaxResponse is used because no album ids need to
            // go back to the client here.
            var responseObject = new AjaxResponse
                                     {
                                         HTML = GetAlbumRightsHtml(albumId, clientId)
                                     };

            return responseObject;
        }

        [WebMethod]
        public AlbumAjaxResponse SaveAlbum(int albumId, int parentId, string albName, string albDesc,
                                           string[] mataDataList, string[] conversionList, string notifyDaysBefor,
                                           int sizeRestriction)
        {
            // Logs every argument at debug level before validation, so rejected calls also appear
            // in the debug log.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("SaveAlbum(" + albumId + ", " + parentId + ", " + albName + ", " + albDesc + ", " +
                          mataDataList + ", " + conversionList + ", " + notifyDaysBefor + ", " + sizeRestriction + ");");
            }
            // Validation runs inside the try, so an authentication failure is logged as a save
            // error too. The bare throw rethrows the same exception, keeping its stack trace,
            // after logging.
            try
            {
                ValidateAuthenticationAndRequest();
                return SaveAlbumInner(albumId, parentId, albName, albDesc, mataDataList, conversionList,
                                      notifyDaysBefor, sizeRestriction);
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Error while saving album!", e);
                }
                throw;
            }
        }

        [WebMethod]
        public AlbumAjaxResponse DeleteAlbum(int albumId, bool deleteAll, bool forceDelete)
        {
            ValidateAuthenticationAndRequest();
            // AlbumID stays 0 for final answers. Only the two branches that return a confirmation
            // question set it to the album's id, so a nonzero AlbumID marks an answer that needs a
            // further call.
            var responseObject = new AlbumAjaxResponse {AlbumID = 0};

            // The root album can never be deleted, whatever flags are passed.
            if (albumId == DataFactory.Instance.RootAlbum.Id)
            {
                responseObject.HTML = "<h3>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting") +
                                      "</h3>";
                return responseObject;
            }

            // Read before any deletion so the client still learns which album to select
            // afterwards. The lookup goes through the root's index, so the id must exist in the
            // tree.
            responseObject.ParentID = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId).ParentAlbumId;

            // An empty album is deleted at once, without any confirmation, even if both flags are
            // false.
            if (DataFactory.Instance.IsAlbumEmpty(albumId))
            {
                DataFactory.Instance.DeleteAlbum(albumId);
                responseObject.HTML = "<h3>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumDeleted") +
                                      "</h3>";
            }
            else if (!deleteAll && !forceDelete)
            {
                // First call on a non-empty album with both flags false: nothing is deleted, and
                // the client gets a question asking whether files and subfolders should go too.
                responseObject.AlbumID = albumId;
                responseObject.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmFileSubfolderDelete");
            }
            else if (deleteAll && !forceDelete)
            {
                // Second step, deleteAll without force: the false argument asks for a non-forced
                // delete. A false result means the album was not removed, which leads into the
                // forced-deletion report below.
                if (DataFactory.Instance.DeleteAlbumAndEverythingInIt(albumId, false))
                {
                    responseObject.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumDeleted");
                }
                else
                {
                    // Forced deletion is only offered when the factory allows it; otherwise the
                    // caller just gets the error text.
                    if (DataFactory.Instance.AllowForcedDeletion)
                    {
                        responseObject.AlbumID = albumId;

                        // usedImageLIstThisImage collects the usage of one image at a time, while
                        // usedImageLIstAll accumulates the usage of every in-use image in the
                        // album.
                        UsedImageList usedImageLIstThisImage = new UsedImageList();
                        UsedImageList usedImageLIstAll = new UsedImageList();
                        UsedImagesProvider uip = new UsedImagesProvider();

                        // Both live and archived images are gathered (ArchiveSearchOptions.Both),
                        // checked against CurrentUser.
                        DataObjectList imagesInAlbum = DataFactory.Instance.GetImages(albumId,ArchiveSearchOptions.Both, CurrentUser, true);

                        foreach (DataObject image in imagesInAlbum)
                        {
                            if (DataFactory.Instance.UsedImagesProvider.IsImageInUse(image.Id))
                            {
                                DataFactory.Instance.UsedImagesProvider.GetUsageOfImage(image.Id, usedImageLIstThisImage);
                                
                                foreach (UsedImage ui in usedImageLIstThisImage)
                                {
                                    usedImageLIstAll.Add(ui);
                                }

                                // The per-image list is cleared so that the next image's usage is
                                // not added twice, then TryRemoveUsedImagesInfo is given the
                                // accumulated list.
                                usedImageLIstThisImage.Clear();
                                uip.TryRemoveUsedImagesInfo(usedImageLIstAll);
                            }
                        }

                        // Several images can be used on the same page; GetDistinctPages reduces
                        // the list so each page is described once in the confirmation text.
                        usedImageLIstAll = usedImageLIstAll.GetDistinctPages();

                        // The confirmation is built as text lines: part 1, one parsed usage
                        // description per page, then part 2. Returning here keeps AlbumID set so
                        // the client can ask for the forced delete.
                        responseObject.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart1") + "\n\n";

                        foreach (UsedImage page in usedImageLIstAll)
                        {
                            responseObject.HTML += DataFactory.Instance.IPage.GetParsedUsageInfo(page, false);
                        }

                        responseObject.HTML += "\n" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart2");


                        return responseObject;
                    }
                    else
                    {
                        responseObject.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting");
                    }
                }
            }
            else if (deleteAll && forceDelete == true && DataFactory.Instance.AllowForcedDeletion == true)
            {
                // Third step, deleteAll and forceDelete with forced deletion allowed: true asks
                // DeleteAlbumAndEverythingInIt for a forced delete, and only its result decides
                // between the deleted and error texts.
                responseObject.HTML = DataFactory.Instance.DeleteAlbumAndEverythingInIt(albumId, true)
                                          ? TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumDeleted")
                                          : TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting");
            }
            else
            {
                // Reached for the remaining combinations, for example forceDelete without
                // deleteAll, or forceDelete when AllowForcedDeletion is false.
                responseObject.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting");
            }

            return responseObject;
        }

        [WebMethod]
        public AlbumAjaxResponse NewAlbum(int parentAlbumId, string clientId)
        {
            ValidateAuthenticationAndRequest();
            // The parent's id is passed as albumId with newAlbum set to true, so the form shows
            // the parent's path, blank name and description fields and the Add button. The
            // response's AlbumID is therefore the parent's id.
            return GetAlbumAdminHtml(parentAlbumId, clientId, true);
        }

        [WebMethod]
        public AjaxResponse SaveRights(int albumId, string[] rightsList, bool recursive)
        {
            ValidateAuthenticationAndRequest();
            // Two passes over the same input: first, entries that still carry at least one right
            // bit are written; then, entries whose bits are all cleared (rows emptied in the
            // editor) are removed. For virtual albums (negative ids) both passes get the whole
            // unfiltered list.
            var list = CreateAlbumRightsList(albumId, rightsList, true);
            DataFactory.Instance.SetAlbumRights(albumId, list, recursive, false);
            list = CreateAlbumRightsList(albumId, rightsList, false);
            DataFactory.Instance.RemoveRightsFromAlbum(albumId, list, recursive);
            // The 0 appears to mean no single album; SaveAlbumInner passes the album id here
            // instead.
            DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, 0);

            var responseObject = new AjaxResponse {HTML = ""};

            return responseObject;
        }

        [WebMethod]
        public AjaxResponse ModifyRights(int albumId, string[] rightsList, bool increase)
        {
            ValidateAuthenticationAndRequest();
            // Only entries with a nonzero bitmask are passed. increase decides whether those
            // rights are added to or taken from the album, and the fixed true is passed straight
            // through to ModifyAlbumRights.
            var list = CreateAlbumRightsList(albumId, rightsList, true);
            DataFactory.Instance.ModifyAlbumRights(albumId, list, true, increase);
            DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, 0);

            var responseObject = new AjaxResponse {HTML = ""};

            return responseObject;
        }

        [WebMethod]
        public AjaxResponse ShowAlbumViewRights(int albumId, string clientId)
        {
            ValidateAuthenticationAndRequest();
            var responseObject = new AjaxResponse
                {
                    HTML = GetAlbumViewRightsHtml(albumId, clientId)
                };

            return responseObject;
        }

        [WebMethod]
        public void SaveViewRights(string sizeData, string formatData, int albumId, bool recursive, SaveMode mode)
        {
            // sizeData is a comma-separated list of "identityName|identityTypeId|maxSizeId"
            // records, and formatData one of
            // "identityName|identityTypeId|conversionFormatId|true-or-false" records. The mode
            // values 0, 1 and 2 come from the saveViewRights buttons rendered in
            // GetAlbumViewRightsHtml.
            ValidateAuthenticationAndRequest();
            var provider = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);

            var sizeDataWorkspace = sizeData.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rightDataSet in sizeDataWorkspace)
            {
                var rightData = rightDataSet.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                string identityName = rightData[0];
                // The numeric type is cast straight to IdentityType. int.Parse throws on a
                // non-numeric field, which ends the whole call part way through the list.
                var identityTypeId = (IdentityType)int.Parse(rightData[1]);
                var maxSizeId = new int?(int.Parse(rightData[2]));

                // -1 is the value of the empty first option in GetMaxSizeSelectHtml and means no
                // size limit, stored as null.
                if (maxSizeId == -1)
                {
                    maxSizeId = null;
                }
                // In Add and Subtract modes an identity without a chosen size is left untouched.
                // Only Normal mode writes the null, clearing the limit.
                if (mode != SaveMode.Normal && maxSizeId == null)
                {
                    continue;
                }

                if (recursive)
                {
                    // Subtract clears the identity's limit (null) rather than lowering it. Add and
                    // Normal both write the chosen size.
                    if (mode == SaveMode.Subtract)
                    {
                        provider.SetRecursiveMaxSizeRightForIdentity(identityName, identityTypeId, null, albumId);
                    }
                    else
                    {
                        provider.SetRecursiveMaxSizeRightForIdentity(identityName, identityTypeId, maxSizeId, albumId);
                    }
                }
                else
                {
                    if (mode == SaveMode.Subtract)
                    {
                        provider.SetMaxSizeRightForIdentity(identityName, identityTypeId, null, albumId);
                    }
                    else
                    {
                        provider.SetMaxSizeRightForIdentity(identityName, identityTypeId, maxSizeId, albumId);
                    }
                }

                // Changes for the Everyone identity trigger a security notification; the name
                // compare ignores case. A record for any other identity sends no notification
                // here.
                if (identityName.ToLower() == DataFactory.Instance.ISecurity.Everyone().Name.ToLower())
                {
                    DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, 0);
                }
            }

            var formatDataWorkspace = formatData.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string rightDataSet in formatDataWorkspace)
            {
                var rightData = rightDataSet.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                string identityName = rightData[0];
                var identityTypeId = (IdentityType)int.Parse(rightData[1]);
                var conversionFormatId = int.Parse(rightData[2]);
                // Only the exact lowercase string "true" counts as selected; "True" or "1" reads
                // as not selected.
                bool rightSelected = rightData[3] == "true";

                // Add and Subtract modes skip unchecked formats, so they only touch formats ticked
                // in the editor; Normal mode writes every record, turning unticked ones off.
                if (mode != SaveMode.Normal && rightSelected == false)
                {
                    continue;
                }
                if (recursive)
                {
                    if (mode == SaveMode.Subtract)
                    {
                        // Subtract turns the ticked format off for the album and, through the
                        // recursive call, for its sub-albums.
                        provider.SetRecursiveConversionFormatRightForIdentity(identityName, identityTypeId, albumId, new []{conversionFormatId}, false);
                    }
                    else
                    {
                        provider.SetRecursiveConversionFormatRightForIdentity(identityName, identityTypeId, albumId, new []{conversionFormatId}, rightSelected);
                    }
                }
                else
                {
                    if (mode == SaveMode.Subtract)
                    {
                        provider.SetConversionFormatRightForIdentity(identityName, identityTypeId, albumId, conversionFormatId, false);
                    }
                    else
                    {
                        provider.SetConversionFormatRightForIdentity(identityName, identityTypeId, albumId, conversionFormatId, rightSelected);
                    }
                }

                if (identityName.ToLower() == DataFactory.Instance.ISecurity.Everyone().Name.ToLower())
                {
                    DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, 0);
                }
            }

        }

        [WebMethod]
        public string GetViewRightsTableRowsForIdentityHtml(string identityName, int identityTypeId, int albumId,
                                                            int rowIndex)
        {
            ValidateAuthenticationAndRequest();
            var provider = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
            // When the identity has no stored view right for this album yet, a blank right is made
            // so a newly added user or group gets an editable row with no size and no formats
            // ticked. The lookup uses the name only; identityTypeId is used just for the blank
            // right.
            IS_AlbumIdentityViewRight right = provider.GetRightsForIdentity(identityName, albumId) ??
                               new IS_AlbumIdentityViewRight
                                   {
                                       Album_id = albumId,
                                       IdentityName = identityName,
                                       IdentityTypeId = identityTypeId
                                   };


            // The same provider calls as GetViewSecuritySettingsHtml, so rows added one at a time
            // match those in the full table.
            IEnumerable<IS_ConversionFormat> conversionFormatsForAlbum = provider.GetConversionFormatsForAlbum(albumId, true, true);
            IEnumerable<IS_ImageMaxSize> maxSizes = provider.GetMaxSizes();

            return GetViewRightsTableRowsForIdentityHtml(right, rowIndex, conversionFormatsForAlbum, maxSizes);
        }

        /// <summary>
        /// Edit-mode shortcut for the three-argument builder.
        /// </summary>
        private AlbumAjaxResponse GetAlbumAdminHtml(int albumId, string clientId)
        {
            return GetAlbumAdminHtml(albumId, clientId, false);
        }

        /// <summary>
        /// Builds the settings form: name and description, metadata table, conversion-format table
        /// and, if enabled, the size limit, followed by the action buttons. Element ids are
        /// prefixed with clientId so that several controls can share one page; the button handlers
        /// are named clientId + SavaAlbum, DeleteAlbum or SaveNewAlbum.
        /// </summary>
        private AlbumAjaxResponse GetAlbumAdminHtml(int albumId, string clientId, bool newAlbum)
        {
            Album albumFromId = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            var sb = new StringBuilder("<div class=\"adminArea\">");
            string disabled = "";

            #region AlbumSettings...

            // The root album's name, description and size fields are rendered with a disabled
            // attribute; the metadata and format tables stay editable.
            if (albumId == DataFactory.Instance.RootAlbum.Id)
            {
                disabled = " disabled=\"true\" ";
            }

            sb.Append("<table class=\"settingsTable\"><tr>");
            sb.Append("<th colspan=\"2\"><span>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/EditAlbumHeading"));
            sb.AppendFormat("<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('{0}Admin.aspx#Album')\" tooltip=\"{1}\"></span></th>",
                TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", null),
                TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp")
                );
            sb.Append("</tr><tr>");

            // Parentpath of album
            if (!newAlbum)
            {
                sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/PathTitle") + "</td>");

                if (albumId != DataFactory.Instance.RootAlbum.Id)
                {
                    // For an existing album the path shown is its parent's full translated path,
                    // with "/" for the root itself.
                    sb.Append("<td>" + HttpUtility.HtmlEncode(albumFromId.ParentAlbum.CompleteAlbumTranslatedPath) + "</td>");
                }
                else
                {
                    sb.Append("<td>/</td>");
                }
            }
            else
            {
                sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/PathTitle") + "</td>");
                // For a new album albumFromId is the parent, so its own path is the place where
                // the new album will be created.
                sb.Append("<td>" + HttpUtility.HtmlEncode(albumFromId.AlbumTranslatedPath) + "</td>");
            }

            sb.Append("</tr><tr>");

            // The name of the album
            sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumTitle") + "</td>");

            if (!newAlbum)
            {
                // Existing values are HTML-encoded before going into the value attribute, so
                // quotes in a name cannot break out of the input tag.
                sb.Append("<td><input type=\"text\" value=\"" + Server.HtmlEncode(albumFromId.TranslatedName) +
                          "\" maxlength=\"100\" size=\"30\" id=\"" + clientId + "txtAlbum\" " + disabled + "/></td>");
            }
            else
            {
                sb.Append("<td><input type=\"text\" value=\"\"" +
                          " maxlength=\"100\" size=\"30\" id=\"" + clientId + "txtAlbum\" /></td>");
            }

            sb.Append("</tr><tr>");

            // Album Description
            sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DescriptionTitle") + "</td>");

            if (!newAlbum)
            {
                sb.Append("<td><input type=\"text\" value=\"" + Server.HtmlEncode(albumFromId.Description) +
                          "\" maxlength=\"500\" size=\"60\" id=\"" + clientId + "txtAlbumDesc\" " + disabled +
                          " /></td>");
            }
            else
            {
                sb.Append("<td><input type=\"text\" value=\"\"" +
                          " maxlength=\"500\" size=\"60\" id=\"" + clientId + "txtAlbumDesc\" /></td>");
            }

            sb.Append("</tr></table>");

            #endregion

            #region Show medatadata...

            sb.Append("<table class=\"settingsTable\"><tr><th colspan=\"6\">");
            sb.Append(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataHeading"));
            sb.Append("</th></tr>");
            sb.Append(GetAlbumMetaDataHtml(albumId));
            sb.Append("</tr></table>");

            #endregion

            #region Show ConversionFormats...

            sb.Append("<table class=\"settingsTable\"><tr><th colspan=\"4\">");
            sb.Append(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConversionFormatHeading"));
            sb.Append("</th></tr>");
            sb.Append(GetConversionFormatsHtml(albumId));
            sb.Append("</table>");

            #endregion

            if (DataFactory.Instance.EnableAlbumSizeRestriction)
            {
                #region Show AlbumSizeRestriction...

                sb.Append("<table class=\"settingsTable\"><tr><th colspan=\"2\">");
                sb.Append(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/SizeRestrictionHeading"));
                sb.Append("</th></tr><tr>");

                sb.Append("<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/SizeRestriction") + "</td>");
                // The stored limit is in bytes and shown in whole megabytes; ByteToMegabyte
                // truncates, so 1,572,864 bytes (1.5 MB) shows as 1.
                sb.Append("<td><input type=\"text\" id=\"" + clientId + "txtAlbumSizeRestriction\" value=\"" + ByteToMegabyte(albumFromId.FileSizeRestriction) + "\" " + disabled + " >");

                if (albumId != DataFactory.Instance.RootAlbum.Id)
                {
                    long tempSizeRestriction = 0;

                    // Walks from the parent up to, but not including, the root and keeps the
                    // smallest nonzero limit found. For example a parent limited to 20 MB under a
                    // grandparent limited to 10 MB gives "(Max 10)". A limit of 0 means none and
                    // is skipped.
                    for (Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumFromId.ParentAlbumId);
                         album.Id != DataFactory.Instance.RootAlbum.Id; album = album.ParentAlbum)
                    {
                        if (album.FileSizeRestriction != 0)
                        {
                            if (tempSizeRestriction == 0 || tempSizeRestriction > album.FileSizeRestriction)
                            {
                                tempSizeRestriction = album.FileSizeRestriction;
                            }
                        }
                    }
                    if (tempSizeRestriction != 0)
                    {
                        sb.Append("(Max " + ByteToMegabyte(tempSizeRestriction) + ")");
                    }
                }

                sb.Append("</td></tr></table>");

                #endregion
            }
            sb.Append("</div>");

            // Edit mode gets Update and Delete buttons; new-album mode only gets Add.
            if (!newAlbum)
            {
                sb.Append("<input type=\"button\" id=\"btnUpdate\" value=\"" +
                          TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/UpdateButton") + "\" onclick=\"" +
                          clientId + "SavaAlbum()\" />");
                sb.Append("<input type=\"button\" id=\"btnDelete\" value=\"" +
                          TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DeleteButton") + "\" onclick=\"" +
                          clientId + "DeleteAlbum()\" />");
            }
            else
            {
                sb.Append("<input type=\"button\" id=\"btnUpdate\" value=\"" +
                          TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AddButton") + "\" onclick=\"" + clientId +
                          "SaveNewAlbum()\" />");
            }

            var albumResponse = new AlbumAjaxResponse
                                    {
                                        HTML = sb.ToString(),
                                        AlbumID = albumId,
                                        ParentID = albumFromId != null ? albumFromId.ParentAlbumId : 0
                                    };

            return albumResponse;
        }

        /// <summary>
        /// Returns the rows of the metadata table for an album: one row per metadata field with a
        /// select box, name, description, a required-in-album box, an alt-text radio button and a
        /// recursive box. SaveAlbum later receives one "id#required#altText#recursive" string for
        /// each field, with a negative id meaning removal.
        /// </summary>
        private string GetAlbumMetaDataHtml(int albumId)
        {
            var metaDataList = new MetaDataList();

            // GetMetaDataWithAlbumOptions fills the list with the metadata fields together with
            // their album-level options such as AlbumMustBeEntered and UseAsAltText.
            DataFactory.Instance.GetMetaDataWithAlbumOptions(albumId, metaDataList);

            int useAsAltTextMetaData = 0;

            // Sorted before the alt-text search, so if several fields are marked the first one by
            // translated name wins.
            metaDataList.SortByTranslatedName();

            // Check if we should use the user or system alt text
            foreach (MetaData mdTmp in metaDataList)
            {
                if (mdTmp.UseAsAltText)
                {
                    useAsAltTextMetaData = mdTmp.MetaDataId;
                    break;
                }
            }

            // When no field is the album's alt text, the radio button falls back to the
            // system-wide alt-text field from the global metadata list.
            if (useAsAltTextMetaData == 0)
            {
                foreach (MetaData mdTmp in DataFactory.Instance.MetaData)
                {
                    if (mdTmp.UseAsSystemAltText)
                    {
                        useAsAltTextMetaData = mdTmp.MetaDataId;
                        break;
                    }
                }
            }

            string html = "<tr class=\"IV-CollumnsHeading\"><th>&nbsp;</th><th>" +
                          Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataNameHeading")) +
                          "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataDescriptionHeading") +
                          "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataRequiredInAlbumHeading") +
                          "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/UseAsAltTextHeading") + "</th>";

            html += "<th class=\"recursiveCol\">" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/Recursive") + "</th></tr>";

            bool selected = false;
            Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            foreach (MetaData md in metaDataList)
            {
                selected = !selected;
                html += "<tr class=\"IV-ListingRowNoHand\">";

                bool mustBeEntered = md.MustBeEntered;
                // A row counts as chosen when the field is mandatory everywhere or the album
                // already holds it; unchosen rows have their other inputs disabled.
                bool selectedMd = md.MustBeEntered ||
                                  (album != null && album.MetaData.GetMetaDataByMetaDataId(md.MetaDataId) != null);
                html += "<td>";

                // A mandatory field cannot be unticked: the visible box is disabled, and a hidden
                // box carrying the real SelectedMetaData name holds the checked value.
                if (mustBeEntered)
                {
                    html += "<input type=\"Checkbox\" name=\"dummy\" " + (selectedMd ? " checked" : "") + " disabled>";
                    html += "<input type=\"Checkbox\" name=\"SelectedMetaData\" value=\"" + md.MetaDataId + "\"" +
                            (selectedMd ? " checked" : "") + " style='display:none;'>";
                }
                else
                {
                    html += "<input type=\"Checkbox\" name=\"SelectedMetaData\"" + " value=\"" + md.MetaDataId + "\"" +
                            (selectedMd ? " checked" : "") + " onclick=\"toggleSelectableOptions(this)\">";
                }

                html += "</td>";

                html += "<td>" + Server.HtmlEncode(md.Name) + "&nbsp;</td>";
                html += "<td><table><tr><td>" + Server.HtmlEncode(md.Description) + "</td>";
                if (md.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedAfter)
                {
                    // Only the archive-date field gets the notify-days box. A missing album or a
                    // negative stored value shows as empty, which matches the -1 written by
                    // SaveAlbumInner.
                    html += "<td><input type='text' name='NotifyDaysBeforeArchive' size=3 value='" +
                            (album == null || album.NotifyDaysBeforeArchive < 0
                                 ? ""
                                 : "" + album.NotifyDaysBeforeArchive) + "' " + (selectedMd ? "" : " disabled") + "></td>";
                    html += "<td>" +
                            TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/NotifyDaysBeforeArchiveMessage") +
                            "</td>";
                }

                html += "</tr></table></td>";
                // The required box is disabled for fields that are mandatory system-wide, and also
                // for unchosen rows.
                html += "<td><input type=\"checkbox\" name=\"requiredInAlbum_\" value=\"" + md.MetaDataId + "\"" +
                        (md.AlbumMustBeEntered ? " checked" : "") + (md.MustBeEntered ? " disabled" : "") +
                        (selectedMd ? "" : " disabled") + "></td>";
                // All rows share one radio group, so at most one field can be picked as alt text.
                // The system alt-text field is also marked with id preCheckedAltText.
                html += "<td><input type=\"radio\" name=\"useAsAltText\" value=\"" + md.MetaDataId + "\"" +
                        (useAsAltTextMetaData == md.MetaDataId ? " checked" : "") + (selectedMd ? "" : " disabled") +
                        (md.UseAsSystemAltText ? " id=\"preCheckedAltText\"" : "") + "></td>";
                // The recursive box has no value; its checked state supplies the fourth '#' field
                // that makes SaveAlbumInner apply the change to sub-albums.
                html += "<td class=\"recursiveCol\"><input type=\"checkbox\" name=\"saveRecursiveMD\" /></td>";
            }

            return html;
        }

        private string GetConversionFormatsHtml(int albumId)
        {
            // Copying userformats since we don't want them to be altered
            ConversionFormatList formats = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList ?? new ConversionFormatList();

            // Marks Selected on the copied formats according to the album's current choices; the
            // clone is what keeps this away from the shared UserFormats list.
            DataFactory.Instance.PopulateConversionFormatsWithAlbumSelection(formats, albumId);

            var sb = new StringBuilder();

            formats.SortByTranslatedName();

            sb.Append("<tr class=\"IV-CollumnsHeading\"><th>&nbsp;</th><th>" + Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataNameHeading")) + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DescriptionCol") + "</th><th class=\"recursiveCol\">" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/Recursive") + "</th></tr>");

            bool selected = false;

            for (int i = 0; i < formats.Count; i++)
            {
                selected = !selected;
                sb.Append("<tr class=\"IV-ListingRowNoHand\">");
                sb.Append("<td>");
                // The checkbox value is the format id, which comes back in SaveAlbumInner's
                // conversionList, negated when the format is being removed.
                sb.Append("<input type=\"Checkbox\" name=\"SelectedConversionFormat\"" + " value=\"" + formats[i].ConversionFormatId + "\"" + (formats[i].Selected ? " checked" : "") + ">");
                sb.Append("</td><td>" + Server.HtmlEncode(formats[i].Name) + "</td>");
                sb.Append("<td>" + Server.HtmlEncode(FormatConversionFormatDescription(formats[i])) + "</td>");
                sb.Append("<td class=\"recursiveCol\"><input type=\"checkbox\" name=\"saveRecursiveCF\" /></td>");
            }

            // A row for the original file is offered only when original download is not enabled
            // globally but can be enabled per album. int.MaxValue is used as its format id in
            // place of a real format.
            if (!DataFactory.Instance.EnableGlobalOriginalFormatDownload && DataFactory.Instance.EnableOriginalFormatPerAlbum)
            {
                sb.Append("<tr class=\"IV-ListingRowNoHand\">");
                sb.Append("<td>");
                sb.Append("<input type=\"Checkbox\" name=\"SelectedConversionFormat\"" + " value=\"" + int.MaxValue + "\"");

                if (DataFactory.Instance.AlbumHasOriginalFormat(albumId))
                {
                    sb.Append(" checked=\"true\" ");
                }

                sb.Append(">");
                sb.Append("</td><td>" + ConversionFormat.Original.TranslatedName + "</td>");
                sb.Append("<td>" + ConversionFormat.Original.TranslatedName + "</td>");
                sb.Append("<td class=\"recursiveCol\"><input type=\"checkbox\" name=\"saveRecursiveCF\" /></td>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds a readable summary from the format's settings, leaving out width, height and DPI
        /// when they are zero. For example width 800, height 0, DPI 72 with aspect ratio kept gives
        /// "Width 800, DPI 72, &lt;type description&gt;, Keep aspect ratio", using the translated
        /// labels.
        /// </summary>
        private static string FormatConversionFormatDescription(ConversionFormat cf)
        {
            string desc = "";

            if (cf.Width > 0)
            {
                desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/WidthCol") + " " + cf.Width + ", ";
            }
            if (cf.Height > 0)
            {
                desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/HeightCol") + " " + cf.Height + ", ";
            }
            if (cf.DPI > 0)
            {
                desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/DPICol") + " " + cf.DPI + ", ";
            }

            // The type description has no trailing separator, so the optional parts after it begin
            // with ", ".
            desc += ConversionFormatTypeFactory.GetDescription(cf.ConversionFormatType);

            if (cf.KeepAspectRatio)
            {
                desc += ", " + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioCol");
            }
            // The translated text holds a $VALUE$ placeholder, which is replaced by the quality
            // number.
            if (cf.CompressionQuality > 0)
            {
                desc += ", " +
                        TranslateClass.Translate(
                            "/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityDescription").Replace(
                            "$VALUE$", "" + (cf.CompressionQuality));
            }

            return desc;
        }

        /// <summary>
        /// Builds the permission editor for an album. The buttons call clientId + SaveRights with
        /// false or true (plain or recursive save) and clientId + ModifyRights with true or false
        /// (add or remove recursively), which map to the SaveRights and ModifyRights web methods.
        /// </summary>
        private string GetAlbumRightsHtml(int albumId, string clientId)
        {
            string albumName = GetAlbumName(albumId);

            var sb = new StringBuilder();

            sb.Append("<table class=\"settingsTable\"><tr><th><span>");
            sb.AppendFormat("{0}: {1}",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SubHeading"),
                Server.HtmlEncode(albumName)
                );
            sb.AppendFormat("<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('{0}Admin.aspx#Security')\" alt=\"{1}\">",
                TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", null),
                TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp")
                );
            sb.Append("</span></th></tr>");
            sb.Append("<tr><td>");
            sb.AppendFormat(
                "<input type=\"button\" class=\"EP-largeButton\" id=\"btnSaveButton\" runat=\"server\" value=\"{0}\" onclick=\"{1}SaveRights(false)\" />",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SaveButton"), clientId);

            // The recursive buttons only appear for real albums with positive ids, since the
            // virtual albums use negative ids.
            if (albumId > 0)
            {
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnSaveRecursiveButton\" runat=\"server\" value=\"{0}\" onclick=\"{1}SaveRights(true)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SaveRecursiveButton"), clientId);
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnAddRecursiveButton\" runat=\"server\" value=\"{0}\" onclick=\"{1}ModifyRights(true)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/AddRecursiveButton"), clientId);
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnRemoveRecursiveButton\" runat=\"server\" value=\"{0}\" onclick=\"{1}ModifyRights(false)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/RemoveRecursiveButton"), clientId);
            }

            sb.Append("</td></tr>");
            sb.Append(GetSecuritySettingsHtml(albumId));
            sb.AppendFormat("<input type=\"button\" value=\"{0}\" onclick=\"selectUsersGroupsDialog()\">", TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/AddUserOrGroupButton"));

            return sb.ToString();
        }

        /// <summary>
        /// The negative ids -1, -2 and -3 stand for virtual albums with fixed translated names; any
        /// other id is looked up in the album index, and that lookup must succeed.
        /// </summary>
        private string GetAlbumName(int albumId)
        {
            string albumName;
            switch (albumId)
            {
                case -1:
                    albumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum");
                    break;
                case -2:
                    albumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum");
                    break;
                case -3:
                    albumName = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum");
                    break;
                default:
                    Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
                    albumName = album.TranslatedName;
                    break;
            }
            return albumName;
        }

        /// <summary>
        /// Renders one table row per identity that holds rights on the album. Real albums (positive
        /// ids) use a fixed set of six bitmask columns; any other id uses the AvailableRights list
        /// of the rights object. Each checkbox is named "type=User:NAME=&lt;username&gt;" or
        /// "type=Group:NAME=&lt;username&gt;" with the right as its value, the format
        /// CreateAlbumRightsList splits on ':'.
        /// </summary>
        private static string GetSecuritySettingsHtml(int albumId)
        {
            string userIcon = DataFactory.Instance.ISecurity.GetUserIcon(UserType.AnyUserSid);
            string groupIcon = DataFactory.Instance.ISecurity.GetUserIcon(UserType.AnyGroupSid);

            string html = "";
            int rowCounter = 0;

            AlbumRightsList albumRights = DataFactory.Instance.GetAlbumRights(albumId);

            if (albumId > 0)
            {
                // The hidden list gives the right values in the same order as the six checkbox
                // columns below (Administer, Read, Create, Change, Erase, View) for the page
                // script.
                html += "<input type=\"hidden\" id=\"availableRightsHidden\" value=\"32:1:2:4:8:16\" />";

                html += "<table class=\"settingsTable\" width=\"100%\" id=\"rightsTable\">";
                html += "<tr><th colspan=\"2\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/GroupUserCol") + "</td>";
                html += "<th colspan=\"7\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityCol") + "</td></tr>";
                html += "<tr class=\"IV-CollumnsHeading\"><th><!--icon--></th><th><!--name--></th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityAdministerCol") + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityReadCol") + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityCreateCol") + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityChangeCol") + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityEraseCol") + "</th><th>" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityViewCol") + "</th><th><!--button--></th></tr>";

                // Each right is a bit in the Rights integer, so one identity's row ticks every
                // column whose bit is set; a Rights value of 33 ticks both the 32 and the 1
                // columns.
                for (int i = 0; albumRights != null && i < albumRights.Count; i++)
                {
                    if (albumRights[i].Identity != null)
                    {
                        int rights = albumRights[i].Rights;
                        string userGroup = albumRights[i].IsUser ? "User:" : "Group:";
                        html += "<tr name=\"rightsTableRow\">";
                        html += "<td><img src=\"" + (albumRights[i].IsUser ? userIcon : groupIcon) + "\"></td>\n";

                        // When a user prefix is configured it is cut from the front of the
                        // displayed name by length alone, so every username is expected to start
                        // with it; the checkbox names keep the full name.
                        if (DataFactory.Instance.UserPrefix == "")
                        {
                            html += "<td>" + albumRights[i].Username + "</td>\n";
                        }
                        else
                        {
                            html += "<td>" + albumRights[i].Username.Remove(0, DataFactory.Instance.UserPrefix.Length) +
                                    "</td>\n";
                        }

                        // Only the first checkbox of each row gets an id, rightsTd plus the row
                        // counter.
                        html += "<td><input id=\"rightsTd" + rowCounter + "\" type=\"checkbox\" name=\"type=" + userGroup +
                                "NAME=" + albumRights[i].Username + "\" value=\"32\" NAME=\"" + albumRights[i].Username +
                                "\" " + ((rights & 32) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                albumRights[i].Username + "\" value=\"1\" NAME=\"" + albumRights[i].Username + "\" " +
                                ((rights & 1) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                albumRights[i].Username + "\" value=\"2\" NAME=\"" + albumRights[i].Username + "\" " +
                                ((rights & 2) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                albumRights[i].Username + "\" value=\"4\" NAME=\"" + albumRights[i].Username + "\" " +
                                ((rights & 4) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                albumRights[i].Username + "\" value=\"8\" NAME=\"" + albumRights[i].Username + "\" " +
                                ((rights & 8) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                albumRights[i].Username + "\" value=\"16\" NAME=\"" + albumRights[i].Username + "\" " +
                                ((rights & 16) > 0 ? " checked" : "") + "></td>\n";
                        html += "<td><input type=\"button\" value=\"" +
                                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/ClearRightsButton") +
                                "\" onclick=\"clearRow( this )\"></td>\n";
                        html += "</tr>";

                        rowCounter++;
                    }
                }
            }
            else
            {
                // We are changing settings for some of the virtual albums here
                RightsList availableRights = albumRights.AvailableRights;

                string availableRightsList = "";
                for (int j = 0; j < availableRights.Count; j++)
                {
                    availableRightsList += availableRights[j].RightsId + ":";
                }
                // Drops the trailing ':' left by the loop, so ids 1 and 2 become "1:2".
                availableRightsList = availableRightsList.Substring(0, availableRightsList.Length - 1);

                html += "<input type=\"hidden\" id=\"availableRightsHidden\" value=\"" + availableRightsList + "\" />";

                string[] rightNames = new string[availableRights.Count];

                for (int j = 0; j < availableRights.Count; j++)
                {
                    rightNames[j] = "" + availableRights[j].RightsId;
                }

                html += "<table width=\"100%\" id=\"rightsTable\" class=\"settingsTable\">";
                html += "<tr><td class=\"IV-SectionHeading\" colspan=\"2\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/GroupUserCol") + "</td>";
                html += "<td class=\"IV-SectionHeading\" colspan=\"3\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SecurityCol") + "</td></tr>";
                html += "<tr class=\"IV-CollumnsHeading\"><th><!--icon--></th><th><!--name--></th>";
                for (int i = 0; i < availableRights.Count; i++)
                {
                    html += "<th>" + TranslateClass.Translate(availableRights[i].Name) + "</th>";
                }
                html += "<th><!--button--></th></tr>";

                for (int i = 0; i < albumRights.Count; i++)
                {
                    if (albumRights[i].Identity != null)
                    {
                        html += "<tr name=\"rightsTableRow\">";
                        html += "<td><img src=\"" + (albumRights[i].IsUser ? userIcon : groupIcon) + "\"></td>\n";
                        if (DataFactory.Instance.UserPrefix == "")
                        {
                            html += "<td>" + albumRights[i].Identity.Name + "</td>\n";
                        }
                        else
                        {
                            html +=
                                "<td>" +
                                albumRights[i].Identity.Name.Remove(0, DataFactory.Instance.UserPrefix.Length) +
                                "</td>\n";
                        }

                        string userGroup = albumRights[i].IsUser ? "User:" : "Group:";
                        for (int r = 0; r < availableRights.Count; r++)
                        {
                            // For virtual albums a box is ticked when the identity's RightsList
                            // holds a right of that type, instead of testing a bit.
                            Rights right = albumRights[i].RightsList.GetRightsByRightsType(availableRights[r].RightsType);
                            html += "<td><input " + (r == 0 ? "id=\"rightsTd" + rowCounter + "\"" : "") +
                                    " type=\"checkbox\" name=\"type=" + userGroup + "NAME=" +
                                    albumRights[i].Username + "\" value=\"" + availableRights[r].RightsId + "\" NAME=\"" +
                                    albumRights[i].Username + "\" " + (right != null ? " checked" : "") +
                                    "></TD>\n";
                        }
                        html += "<td><input type=\"button\" value=\"" +
                                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/ClearRightsButton") +
                                "\" onclick=\"clearRow( this )\"></td>\n";
                        html += "</tr>";

                        rowCounter++;
                    }
                }
            }
            // rowCounter only counts rows actually written (non-null identity), so the no-settings
            // message also shows when every entry lacked an identity.
            if (rowCounter == 0)
            {
                html += ("<tr><td colspan=\"5\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/NoSettings") +
                        "</td></tr>");
            }
            html += ("</table>");

            return html;
        }

        /// <summary>
        /// Creates the album when albumId is 0 (under parentId) or loads the existing one, then
        /// writes the name, description, archive notice, size limit, metadata and conversion
        /// formats. Each metadataList entry is "id#albumMustBeEntered#useAsAltText#recursive" and
        /// each conversionList entry is "id#recursive"; a negative id means removal. Failures are
        /// thrown as exceptions with translated messages, which SaveAlbum logs and rethrows.
        /// </summary>
        private static AlbumAjaxResponse SaveAlbumInner(int albumId, int parentId, string name, string description, string[] metaDataList, string[] conversionList, string notifyDaysBefor, int sizeRestriction)
        {
            // Only an exact empty string is rejected; a null name passes this check.
            if (name == "")
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Album name is empty!");
                }
                throw new Exception(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorValidatingAlbumName"));
            }

            // Apostrophes are removed from the name before it is stored.
            name = name.Replace("'", "");
            Album album;
            if (albumId == 0)
            {
                // UpdateAlbum is called right away on the new album, so it gets an Id before view
                // rights are copied from its parent to it.
                album = new Album(name, 0) {ParentAlbumId = parentId};
                DataFactory.Instance.UpdateAlbum(album);

                var viewRightsProvider = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
                viewRightsProvider.CopyViewRightsToNewAlbum(album.ParentAlbumId, album.Id);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("View rights copied from parent album to new album.");
                }
            }
            else
            {
                album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Album created/fetched album.Id = " + album.Id);
            }

            album.Name = name;
            album.Description = description;

            // -1 is passed as the second argument; GetAlbumMetaDataHtml shows any negative stored
            // value as an empty field.
            album.NotifyDaysBeforeArchive = StringUtil.ToInt32(notifyDaysBefor, -1);

            // The root's size limit is never changed here.
            if (DataFactory.Instance.EnableAlbumSizeRestriction && album.Id != DataFactory.Instance.RootAlbum.Id)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("AlbumSizeRestriction is enabled!");
                }

                long tempSizeRestriction = 0;

                // Walks up from the parent to just below the root. An ancestor's nonzero limit is
                // recorded when it is smaller than the requested size or when no size (0) was
                // requested; later ancestors overwrite earlier ones, and tempSizeRestriction only
                // needs to be nonzero for the check below.
                for (Album itterAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(album.ParentAlbumId);
                     itterAlbum.Id != DataFactory.Instance.RootAlbum.Id; itterAlbum = itterAlbum.ParentAlbum)
                {
                    if (itterAlbum.FileSizeRestriction != 0)
                    {
                        if (itterAlbum.FileSizeRestriction < MegabyteToByte(sizeRestriction) || sizeRestriction == 0)
                        {
                            tempSizeRestriction = itterAlbum.FileSizeRestriction;
                        }
                    }
                }

                // Rejects a request larger than the parent's own limit when an ancestor limit was
                // recorded. Example: parent limited to 10 MB, request 20 → 20,971,520 bytes
                // exceeds 10,485,760, so the save stops here before any metadata is written. A
                // request of 0 never exceeds the parent's limit and is stored as 0, meaning no
                // limit.
                if (albumId != DataFactory.Instance.RootAlbum.Id &&
                    MegabyteToByte(sizeRestriction) > album.ParentAlbum.FileSizeRestriction &&
                    tempSizeRestriction != 0)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("Restriction is bigger than parent restriction, MegabyteToByte(sizeRestriction)=" +
                                  MegabyteToByte(sizeRestriction) + ", album.ParentAlbum.FileSizeRestriction=" +
                                  album.ParentAlbum.FileSizeRestriction + ", tempSizeRestriction=" +
                                  tempSizeRestriction);
                    }
                    throw new Exception(
                        TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/SizeRestrictionBiggerThanParentError"));
                }
                album.FileSizeRestriction = MegabyteToByte(sizeRestriction);

                if (Log.IsDebugEnabled)
                {
                    Log.Debug("AlbumSizeRestriction is set to " + album.FileSizeRestriction);
                }
            }

            // The ids are collected as comma-separated strings, for example "3,7,", which the
            // MetaDataList constructor takes.
            string newMetaDataList = "";
            string removeMetaDataList = "";
            for (int i = 0; i < metaDataList.Length; i++)
            {
                if (metaDataList[i] != null)
                {
                    // Only the text before the first '#' is the id; negative ids are flipped to
                    // positive and collected for removal.
                    int id = int.Parse(metaDataList[i].Substring(0, metaDataList[i].IndexOf("#")));
                    if (id < 0)
                    {
                        id *= -1;
                        removeMetaDataList += id + ",";
                    }
                    else
                    {
                        newMetaDataList += id + ",";
                    }
                }
            }

            var newMetaData = new MetaDataList(newMetaDataList);
            var removeMetaData = new MetaDataList(removeMetaDataList);
            var usedMetaData = new MetaDataList();

            // Second pass over the same input: the '#' flags are copied onto the matching new
            // metadata objects. Negative ids never equal a positive MetaDataId, so removal entries
            // get no flags.
            for (int i = 0; i < metaDataList.Length; i++)
            {
                if (metaDataList[i] != null)
                {
                    string[] s = metaDataList[i].Split(new[] {'#'});
                    for (int j = 0; j < newMetaData.Count; j++)
                    {
                        if (newMetaData[j].MetaDataId == int.Parse(s[0]))
                        {
                            newMetaData[j].AlbumMustBeEntered = bool.Parse(s[1]);
                            newMetaData[j].UseAsAltText = bool.Parse(s[2]);
                            // The fourth flag asks for the field to be pushed down to all
                            // sub-albums as well.
                            if (bool.Parse(s[3]))
                            {
                                usedMetaData.Add(newMetaData[j]);
                            }
                        }
                    }
                }
            }

            // The album's metadata is replaced by exactly the positive ids from the input, so a
            // field left out of the list is dropped from this album.
            album.MetaData = newMetaData;
            DataFactory.Instance.UpdateAlbum(album);
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Metadata saved to album!");
            }

            // Recursive add and removal run after the album itself has been saved and affect only
            // its descendants.
            if (usedMetaData.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Metadata will be added recursivly!");
                }

                SaveMetaDataRecursive(album, usedMetaData, true);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Metadata has been added recursivly!");
                }
            }

            if (removeMetaData.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Metadata will be removed recursivly!");
                }

                SaveMetaDataRecursive(album, removeMetaData, false);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Metadata has been removed recursivly!");
                }
            }

            // A copy of the user formats is taken so that setting Selected below does not change
            // the shared list. Formats not named in conversionList keep whatever Selected value
            // the copy has.
            var viewConvList = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList ?? new ConversionFormatList();
            var viewRecursive = new ConversionFormatList();
            var removeRecursive = new ConversionFormatList();
            
            // Each entry is parsed on its own; a malformed entry is logged at debug level and
            // skipped, and the rest are still applied.
            for (int i = 0; i < conversionList.Length; i++)
            {
                try
                {
                    var values = conversionList[i].Split(new[] {'#'});
                    int id = int.Parse(values[0]);
                    bool remove = false;
                    if (id < 0)
                    {
                        remove = true;
                        id *= -1;
                    }

                    // An id not found among the user formats is ignored; ids such as int.MaxValue
                    // only take effect if that list contains them.
                    ConversionFormat cf = viewConvList.GetConversionFormatByConversionFormatId(id);

                    if (cf != null)
                    {
                        // A negative id unticks the format for this album, a positive one ticks
                        // it; the recursive flag then places it in the matching push-down list.
                        cf.Selected = !remove;
                        if (bool.Parse(values[1]))
                        {
                            if (remove)
                            {
                                removeRecursive.Add(cf);
                            }
                            else
                            {
                                viewRecursive.Add(cf);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug(ex);
                }
            }

            if (viewRecursive.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Conversion formats will be added recursivly!");
                }

                SaveConversionFormatRecursive(album, viewRecursive, true);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Conversion formats has been adde recursivly!");
                }
            }

            if (removeRecursive.Count > 0)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Conversion formats will be removed recursivly!");
                }

                SaveConversionFormatRecursive(album, removeRecursive, false);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Conversion formats has been removed recursivly!");
                }
            }

            // Stores the final format selection for this album after the sub-albums have been
            // handled.
            DataFactory.Instance.SetAlbumConversionFormats(album.Id, viewConvList);
            if (Log.IsDebugEnabled)
            {
                Log.Debug("SetAlbumConversionFormats called!");
            }

            // Sends a security update for this album's id, unlike the other calls in this class
            // which pass 0.
            DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, album.Id);

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Cache invalidated!");
            }
            // For a new album AlbumID holds the id given by UpdateAlbum, so the client can select
            // it.
            var responseObject = new AlbumAjaxResponse
                                     {
                                         AlbumID = album.Id,
                                         ParentID = parentId,
                                         HTML = ""
                                     };

            if (Log.IsDebugEnabled)
            {
                Log.Debug("AlbumAjaxResponse,  AlbumID=" + responseObject.AlbumID + ", ParentID=" + responseObject.ParentID + ", HTML=" + responseObject.HTML);
            }

            return responseObject;
        }

        /// <summary>
        /// Applies a metadata change to every descendant of parent, depth first, saving each one
        /// with UpdateAlbum; parent itself is not changed. With selected true the fields in md are
        /// added or replaced, otherwise they are removed.
        /// </summary>
        private static void SaveMetaDataRecursive(Album parent, MetaDataList md, bool selected)
        {
            AlbumList childAlbums = parent.ChildAlbums;

            if (childAlbums.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < childAlbums.Count; i++)
            {
                // The recursion runs before the child is changed, so the deepest albums are
                // updated first.
                SaveMetaDataRecursive(childAlbums[i], md, selected);

                if (selected)
                {
                    for (int j = 0; j < md.Count; j++)
                    {
                        for (int k = 0; k < childAlbums[i].MetaData.Count; k++)
                        {
                            if (childAlbums[i].MetaData[k].MetaDataId == md[j].MetaDataId)
                            {
                                childAlbums[i].MetaData.RemoveAt(k);
                                // After RemoveAt the next item has moved to index k, so k is
                                // stepped back to check it too.
                                k--;
                            }
                                // Make sure that we don't have more than one metadata with alt-text
                            else if (md[j].UseAsAltText && childAlbums[i].MetaData[k].UseAsAltText)
                            {
                                childAlbums[i].MetaData[k].UseAsAltText = false;
                            }
                        }
                        // The same md objects, with their album-level flags, are added to every
                        // child, replacing any earlier entry with the same id.
                        childAlbums[i].MetaData.Add(md[j]);
                    }
                }
                else
                {
                    // Removal rebuilds the child's list with every field whose id is not in md,
                    // leaving the rest in their original order.
                    var newMetaData = new MetaDataList();

                    for (int j = 0; j < childAlbums[i].MetaData.Count; j++)
                    {
                        bool add = true;
                        for (int k = 0; k < md.Count; k++)
                        {
                            if (md[k].MetaDataId == childAlbums[i].MetaData[j].MetaDataId)
                            {
                                add = false;
                            }
                        }
                        if (add)
                        {
                            newMetaData.Add(childAlbums[i].MetaData[j]);
                        }
                    }

                    childAlbums[i].MetaData = newMetaData;
                }
                DataFactory.Instance.UpdateAlbum(childAlbums[i]);
            }
        }

        /// <summary>
        /// Pushes a conversion-format change to every descendant of parent, depth first, storing
        /// each child's list with SetAlbumConversionFormats; parent itself is not changed. With
        /// selected true the formats in cfl are added; otherwise they are unticked.
        /// </summary>
        private static void SaveConversionFormatRecursive(Album parent, ConversionFormatList cfl, bool selected)
        {
            AlbumList childAlbums = parent.ChildAlbums;

            if (childAlbums.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < childAlbums.Count; i++)
            {
                SaveConversionFormatRecursive(childAlbums[i], cfl, selected);

                // Each child's existing formats are first marked as selected, so the list written
                // back keeps them all.
                for (int j = 0; j < childAlbums[i].ConversionFormats.Count; j++)
                {
                    childAlbums[i].ConversionFormats[j].Selected = true;

                    // On removal the formats whose ids match cfl are unticked again, so they are
                    // the only ones turned off.
                    if (!selected)
                    {
                        for (int k = 0; k < cfl.Count; k++)
                        {
                            if (childAlbums[i].ConversionFormats[j].ConversionFormatId == cfl[k].ConversionFormatId)
                            {
                                childAlbums[i].ConversionFormats[j].Selected = false;
                            }
                        }
                    }
                }

                // On add the cfl entries are appended to the child's list; a format the child
                // already has appears twice in the list written back.
                if (selected)
                {
                    for (int k = 0; k < cfl.Count; k++)
                    {
                        childAlbums[i].ConversionFormats.Add(cfl[k]);
                    }
                }

                DataFactory.Instance.SetAlbumConversionFormats(childAlbums[i].Id, childAlbums[i].ConversionFormats);
            }
        }

        /// <summary>
        /// Turns the editor's checkbox data into rights objects. Each entry is
        /// "type=User:NAME=bob:32:1": the first two parts lose their five-character "type=" and
        /// "NAME=" prefixes, and the rest are right values. For real albums the result is filtered
        /// by usersWithRightsLeft (true keeps entries with bits set, false keeps those with none);
        /// other album ids are returned unfiltered.
        /// </summary>
        private static AlbumRightsList CreateAlbumRightsList(int albumId, string[] rightsList, bool usersWithRightsLeft)
        {
            var list = new AlbumRightsList();

            for (int i = 0; i < rightsList.Length; i++)
            {
                if (rightsList[i] != null)
                {
                    // A colon inside a username would give extra parts, which would then be read
                    // as right values.
                    var data = rightsList[i].Split(new[] {':'});

                    // IsUser is true only when the type text is "user" in any case; anything else
                    // counts as a group.
                    var right = new AlbumRights
                                    {
                                        Username = data[1].Substring(5),
                                        IsUser = data[0].Substring(5).ToLower().Equals("user")
                                    };

                    int newRights = 0;
                    for (int j = 2; j < data.Length; j++)
                    {
                        // If we add rights to virtual albums ... the view rights should be created.
                        if (albumId < 0)
                        {
                            // Virtual albums (negative ids) get one Rights object with Value 1 per
                            // listed right, and their bitmask stays 0.
                            var newRight = new Rights(StringUtil.ToInt32(data[j], 0), null, 0) {Value = 1};
                            right.RightsList.Add(newRight);
                        }
                        else
                        {
                            // Real albums combine the values into one bitmask, so "32" and "1"
                            // give 33; a value that does not parse adds 0.
                            newRights |= StringUtil.ToInt32(data[j], 0);
                        }
                    }

                    right.Rights = newRights;

                    list.Add(right);
                }
            }

            if (albumId > 0)
            {
                var newList = new AlbumRightsList();
                for (int i = 0; i < list.Count; i++)
                {
                    if (usersWithRightsLeft)
                    {
                        if (list[i].Rights > 0)
                        {
                            newList.Add(list[i]);
                        }
                    }
                    else
                    {
                        if (list[i].Rights == 0)
                        {
                            newList.Add(list[i]);
                        }
                    }
                }

                list = newList;
            }

            return list;
        }

        /// <summary>
        /// Integer megabytes, truncated: 5,242,880 bytes gives 5 and 1,572,864 gives 1.
        /// </summary>
        private static int ByteToMegabyte(long bytes)
        {
            return (int) (bytes/(1024*1024.00));
        }

        /// <summary>
        /// Whole megabytes to bytes: 5 gives 5,242,880. The long parameter keeps large values from
        /// overflowing int.
        /// </summary>
        private static long MegabyteToByte(long mb)
        {
            return ((mb)*1024*1024);
        }

        /// <summary>
        /// How SaveViewRights treats incoming records. Normal writes every record, Add only applies
        /// chosen sizes and ticked formats, and Subtract clears the chosen sizes and unticks the
        /// ticked formats. The members keep C#'s default values 0, 1 and 2, which the
        /// saveViewRights buttons send.
        /// </summary>
        public enum SaveMode
        {
            Normal,
            Add,
            Subtract
        }

        #region Views...

        /// <summary>
        /// Builds the view-rights editor: the header, the Save, Save-recursive, Add-recursive and
        /// Remove-recursive buttons, the per-identity table and a button to add users or groups.
        /// </summary>
        private string GetAlbumViewRightsHtml(int albumId, string clientId)
        {
            string albumName = GetAlbumName(albumId);

            var sb = new StringBuilder();

            // The album id is put in a hidden field for the page script, since the saveViewRights
            // calls below do not include it.
            sb.AppendFormat("<input type=\"hidden\" id=\"currentViewRightsAlbumId\" value=\"{0}\"/>", albumId);


            sb.Append("<table class=\"settingsTable\"><tr><th><span>");
            sb.AppendFormat("{0}: {1}",
                TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/ViewSecurityAdmin/SubHeading"),
                Server.HtmlEncode(albumName)
                );
            sb.AppendFormat(
                "<img src=\"../Images/icon_help_small.png\" style=\"cursor: pointer;\" onclick=\"showHelp('{0}Admin.aspx#ViewSecurity')\" alt=\"{1}\">",
                TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", null),
                TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Toolbar/ShowHelp")
                );
            sb.Append("</span></th></tr>");
            sb.Append("<tr><td>");
            sb.AppendFormat("<input type=\"button\" class=\"EP-largeButton\" id=\"btnSaveButton\" runat=\"server\" " +
                "value=\"{0}\" onclick=\"saveViewRights(false, 0)\" />",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SaveButton"));

            // As in the permission editor, the recursive variants are only offered for real albums
            // with positive ids.
            if (albumId > 0)
            {
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnSaveRecursiveButton\" runat=\"server\" " +
                    "value=\"{0}\" onclick=\"saveViewRights(true, 0)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/SaveRecursiveButton"));
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnAddRecursiveButton\" runat=\"server\" " +
                    "value=\"{0}\" onclick=\"saveViewRights(true, 1)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/AddRecursiveButton"));
                sb.AppendFormat(
                    "<input type=\"button\" class=\"EP-largeButton\" id=\"btnRemoveRecursiveButton\" runat=\"server\" " +
                    "value=\"{0}\" onclick=\"saveViewRights(true, 2)\" />",
                    TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/RemoveRecursiveButton"));
            }

            sb.Append("</td></tr>");
            sb.Append(GetViewSecuritySettingsHtml(albumId));
            sb.AppendFormat("<input type=\"button\" value=\"{0}\" onclick=\"selectUsersGroupsForViewRightsDialog()\">",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/AddUserOrGroupButton"));

            return sb.ToString();
        }

        /// <summary>
        /// Builds the view-rights table: one expandable row per identity with stored view rights,
        /// or a no-settings row when there are none.
        /// </summary>
        private static string GetViewSecuritySettingsHtml(int albumId)
        {
            var provider = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
            IEnumerable<IS_AlbumIdentityViewRight> rights = provider.GetRightsForAlbum(albumId);
            IEnumerable<IS_ConversionFormat> conversionFormatsForAlbum = provider.GetConversionFormatsForAlbum(albumId, true, true);
            IEnumerable<IS_ImageMaxSize> maxSizes = provider.GetMaxSizes();

            var html = new StringBuilder();
            html.Append("<table class=\"settingsTable\" id=\"viewRightsTable\">");
            html.AppendFormat("<tr><th></th><th colspan=\"2\">{0}</th><th>{1}</th><th></th></tr>",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/GroupUserCol"),
                TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/ViewSecurityAdmin/MaxSize")
                );

            int rowIndex = 0;
            foreach (IS_AlbumIdentityViewRight right in rights)
            {
                // An identity with neither a size limit nor any format right is left out of the
                // table.
                if (right.MaxSizeId == null && right.IS_AlbumIdentityConversionFormatsViewRights.Count == 0)
                {
                    continue;
                }
                html.Append(GetViewRightsTableRowsForIdentityHtml(right, rowIndex, conversionFormatsForAlbum, maxSizes));
                // rowIndex goes up for every identity passed to the row builder, even if it
                // returns an empty string because of the user-prefix filter, so the indexes can
                // skip numbers.
                rowIndex++;
            }

            if (rowIndex == 0)
            {
                html.Append("<tr><td colspan=\"5\">" + TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/NoSettings") + "</td></tr>");
            }

            html.Append("</table>\n");

            return html.ToString();
        }

        /// <summary>
        /// Returns a parent row (plus and minus toggles, icon, name, size select and a clear
        /// button) followed by one hidden child row per conversion format with a tick box. The
        /// parent row's id rightsParentRow_N and the children's class rightsChildRow_N share the
        /// same rowIndex N, which the toggle and delete script calls receive.
        /// </summary>
        private static string GetViewRightsTableRowsForIdentityHtml(IS_AlbumIdentityViewRight right, int rowIndex,
                                                                    IEnumerable<IS_ConversionFormat>
                                                                        conversionFormatsForAlbum,
                                                                    IEnumerable<IS_ImageMaxSize> maxSizes)
        {
            var html = new StringBuilder();

            // When a user prefix is set, identities without it produce no rows at all, which also
            // keeps the Remove call below within the name.
            if (!string.IsNullOrEmpty(DataFactory.Instance.UserPrefix))
            {
                if (!right.IdentityName.StartsWith(DataFactory.Instance.UserPrefix))
                {
                    return "";
                }
            }


            bool isUser = right.IdentityTypeId == (int)IdentityType.User;
            string groupPrefix = isUser ? "User:" : "Group:";
            string rowId = "rightsParentRow_" + rowIndex;
            // The row's name attribute holds "identityName#identityTypeId" so that users and
            // groups with the same name stay apart.
            string identityTypeIdentityName = right.IdentityName + "#" + right.IdentityTypeId;

            string userIcon = DataFactory.Instance.ISecurity.GetUserIcon(UserType.AnyUserSid);
            string groupIcon = DataFactory.Instance.ISecurity.GetUserIcon(UserType.AnyGroupSid);

            html.AppendFormat("<tr id=\"{0}\"name=\"{1}\" class=\"rightsParentRow\" style=\"cursor:pointer;\">",
                rowId, identityTypeIdentityName
                );
            html.AppendFormat(
                "<td id=\"plus_{0}\"  onclick=\"toggleViewRightsChildrenRows({0})\"><img src=\"../Controls/img/AjaxAlbumAdminControl/plus.gif\"/></td>",
                rowIndex
                );
            html.AppendFormat(
                "<td id=\"minus_{0}\" onclick=\"toggleViewRightsChildrenRows({0})\" style=\"display:none;\"><img src=\"../Controls/img/AjaxAlbumAdminControl/minus.gif\"/></td>",
                rowIndex
                );
            html.AppendFormat("<td><img src=\"{0}\"></td>\n", isUser ? userIcon : groupIcon);

            string name = DataFactory.Instance.UserPrefix == ""
                              ? right.IdentityName
                              : right.IdentityName.Remove(0, DataFactory.Instance.UserPrefix.Length);
            html.AppendFormat("<td>{0}</td>\n", name);

            html.AppendFormat("<td>{0}</td>", GetMaxSizeSelectHtml(maxSizes, right));

            html.AppendFormat(
                "<td><input type=\"button\" value=\"{0}\" onclick=\"deleteViewRightRows({1})\"></td>\n",
                TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/ClearRightsButton"),
                rowIndex
                );

            html.Append("</tr>");

            string oringal =
                TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/ViewSecurityAdmin/Original");

            foreach (IS_ConversionFormat conversionFormat in conversionFormatsForAlbum)
            {
                if (conversionFormat == null) continue;

                html.AppendFormat("<tr class=\"rightsChildRow_{0}\" style=\"display:none;\"><td></td>", rowIndex);

                // A format is ticked when the identity holds a view right for that format id.
                var selected = right.IS_AlbumIdentityConversionFormatsViewRights.FirstOrDefault(x => x.ConversionFormatId == conversionFormat.ConversionFormatId) != null;
                string checkedValue = selected
                                          ? @"checked=""checked"""
                                          : "";

                // The checkbox id packs
                // "formatRight#identityName#identityTypeId#conversionFormatId", the same fields as
                // a formatData record for SaveViewRights.
                html.AppendFormat(
                    @"<td><input type=""checkbox"" id=""formatRight#{0}#{1}#{2}"" {3}></td>",
                    right.IdentityName,
                    right.IdentityTypeId, conversionFormat.ConversionFormatId, checkedValue);

                // The format named "SYSTEM" is shown with the translated label for the original
                // image.
                html.AppendFormat("<td>{0}</td>", 
                    ( conversionFormat.Name == "SYSTEM" ) ? oringal : conversionFormat.Name
                    );

                html.Append(
                    "<td></td><td></td></tr>");
            }

            return html.ToString();
        }

        /// <summary>
        /// Builds the size drop-down for one identity: an empty option with value -1 (no limit,
        /// stored as null by SaveViewRights) followed by one option per size, with the identity's
        /// current size preselected. Its id "sizeRight#identityName#identityTypeId" carries the
        /// same fields as a sizeData record.
        /// </summary>
        private static string GetMaxSizeSelectHtml(IEnumerable<IS_ImageMaxSize> maxSizes, IS_AlbumIdentityViewRight right)
        {
            var html = new StringBuilder();

            html.AppendFormat("<select id=\"sizeRight#{0}#{1}\"><option value=\"-1\"></option>", right.IdentityName,
                              right.IdentityTypeId);
            foreach (IS_ImageMaxSize maxSize in maxSizes)
            {
                string selected = right.MaxSizeId != null && right.MaxSizeId == maxSize.MaxSizeId
                                      ? "selected=\"selected\""
                                      : "";
                html.AppendFormat(@"<option {0} value=""{1}"">{2}</option>", selected, maxSize.MaxSizeId, maxSize.MaxSize);
            }
            html.Append("</select>");

            return html.ToString();
        }

        #endregion
    }
}
