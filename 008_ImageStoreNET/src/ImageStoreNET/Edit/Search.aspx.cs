/*
 * Runs an image search page. It can first delete images named in the query string, then shows a
 * one-time delete error message, loads matching images from DataFactory and narrows them by IPTC
 * values before handing them to ShowImagesControl1. Deleting ends with a redirect back to
 * Search.aspx without the delete parameters. Because of that redirect, a failed delete is reported
 * through a session flag that the next load shows once and removes.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using EPiServer.PlugIn;

namespace ImageStoreNET.Edit
{
    /// <summary>
    /// Summary description for Search.
    /// </summary>
    public class Search : SearchBaseForm
    {
        /// <summary>
        /// Session key for the flag set by DeleteImages and read and removed on the next Page_Load.
        /// </summary>
        private const string DELETEIMAGESERRORKEY = "DeleteImagesErrorKey";

        protected DataList ImagesList;
        protected Label SearchResult;
        protected Label lblErrorMessage;
        protected ImageStoreNET.Controls.ShowImagesControl ShowImagesControl1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // DeleteImages ends in Response.Redirect with endResponse true, so the rest of this
            // load doesn't run after a delete.
            if (Request["action"] != null && Request["action"].ToLower().Equals("deleteimages"))
            {
                DeleteImages();
            }

            if (Session[DELETEIMAGESERRORKEY] != null)
            {
                lblErrorMessage.Visible = true;
                lblErrorMessage.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteImageError");
                Session.Remove(DELETEIMAGESERRORKEY);
            }
            else
            {
                lblErrorMessage.Visible = false;
            }

            // Without any query string parameters no search runs and the control gets no images.
            if (Request.QueryString.Count > 0)
            {
                //Get images from db
                DataObjectList images = DataFactory.Instance.GetImages(AlbumId,
                ArchiveSearchOption, SearchString, SelectedCategories,
                CategorySearchCondition, MetaDataSearchCondition, null, AddedBy, AddedByOption, true, false, string.Empty, CurrentUser, true);

                // Update show images control
                ShowImagesControl1.ApplicationMode = ApplicationMode;
                ShowImagesControl1.CategoryId = 0;
                ShowImagesControl1.QueryString = SearchQueryUrl;				
                ShowImagesControl1.GroupBy = GroupByTypes.Album;
                ShowImagesControl1.NoImagesMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Search/NoHits");

                IptcKeyList listOption = this.IptcOptionList;

                // With no IPTC keys selected, the DataFactory result is shown unfiltered.
                if (listOption != null && listOption.Count > 0)
                {
                    //Filter it 
                    DataObjectList filteredImages = new DataObjectList();
                    bool bMatchAll = this.IptcMatchAll;

                    // Match-all keeps an image only if every key's value contains that key's
                    // search text, ignoring case. With the keys Keyword "sea" and City "bergen",
                    // an image with Keyword "Seaside" and no City value is excluded, but match-any
                    // would keep it.
                    if (bMatchAll)
                    {
                        foreach (DataObject dobj in images)
                        {
                            bool bMatchAllFiltered = true;

                            foreach (IptcKey key in listOption)
                            {
                                IptcValue val = dobj.IptcData.GetByKeyId(key.ID);

                                if (val == null || (val.Value.ToLower().IndexOf(key.SearchValue.ToLower()) == -1))
                                {
                                    bMatchAllFiltered = false;
                                    break;
                                }
                            }
                            if (bMatchAllFiltered)
                            {
                                filteredImages.Add(dobj);
                            }
                        }
                    }
                    else
                    {
                        foreach (DataObject dobj in images)
                        {
                            foreach (IptcKey key in listOption)
                            {
                                IptcValue val = dobj.IptcData.GetByKeyId(key.ID);

                                if (val != null && val.Value.ToLower().IndexOf(key.SearchValue.ToLower()) > -1)
                                {
                                    filteredImages.Add(dobj);
                                    // The break stops after the first matching key, so each image
                                    // is added at most once.
                                    break;
                                }
                            }
                        }
                    }

                    images = filteredImages;
                }


                // Update show images control
                this.ShowImagesControl1.Images = images;
            }
        }

        private void DeleteImages()
        {
            string[] imageIdToDelete = Request.QueryString.GetValues("deleteImage");

            // Starts as true, so an absent or empty deleteImage list never sets the error flag.
            bool imageWasDeleted = true;

            //Delete all images from database
            if (imageIdToDelete != null && imageIdToDelete.Length > 0)
            {
                for (int i = 0; i < imageIdToDelete.Length; i++)
                {
                    int imageId = StringUtil.ToInt32(imageIdToDelete[i]);

                    // A failed delete only records the failure, and the loop goes on with the
                    // remaining ids.
                    if (!DataFactory.Instance.DeleteDataObject(imageId, this.CurrentUser))
                    {
                        imageWasDeleted = false;
                    }
                    else
                    {
                        // Listeners are only told about ids that were actually deleted.
                        DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, imageId);
                    }
                }
            }

            if (!imageWasDeleted)
            {
                Session.Add(DELETEIMAGESERRORKEY, true);
            }

            //Remove parameters and redirect browser to search screen
            UriUtil uri = new UriUtil("Search.aspx");
            AppendNeccessaryParametersToUrl(uri);

            // Rebuilds the current URL without the delete action, the ids and PARAMETER_IMAGEID,
            // so the search criteria are kept and a reload won't delete again.
            UriUtil currentRawUrl = new UriUtil("Search.aspx?" + Request.QueryString);
            currentRawUrl["deleteImage"] = null;
            currentRawUrl["action"] = null;
            currentRawUrl[PARAMETER_IMAGEID] = null;

            // Adds the parameters that AppendNeccessaryParametersToUrl put on uri.
            currentRawUrl.MergeParameters(uri, false);

            string redirectUrl = currentRawUrl.ToString();
            Response.Redirect(redirectUrl, true);
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so Page_Load is wired to Load before the
        /// page goes on to load.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
