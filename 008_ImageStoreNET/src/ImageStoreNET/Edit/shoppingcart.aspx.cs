/*
 * Handles the shopping-cart page for users with shopping rights. A request may delete one order
 * row, add rows for the images named in the query string, or otherwise render the active order.
 * Adding first makes sure an active order exists. It then takes one of three paths: a temporary
 * image, images converted to a format, or the original images. It ends by redirecting back to this
 * page, so the render path runs on the next request. ImageIDs decides whether adding happens at
 * all, while the lazily read ConversionFormatId and Images values feed the add paths.
 */
using System;
using Se.AlteTec;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Edit
{
    /// <summary>
    /// Shopping cart page form.
    /// </summary>
    public class ShoppingCart : EditBaseForm
    {
        protected System.Web.UI.WebControls.Label HeadLineLabel;
        protected System.Web.UI.WebControls.Label ActiveOrderLabel;
        protected System.Web.UI.WebControls.Label EmptyLabel;
        protected System.Web.UI.WebControls.Label NumOfFilesHeadLineLabel;
        protected System.Web.UI.WebControls.Label NumOfFilesLabel;
        protected System.Web.UI.WebControls.Label SelectListLabel;
        protected System.Web.UI.WebControls.Label RemoveLinkLabel;
        protected System.Web.UI.WebControls.Label ShowLinkLabel;
        protected System.Web.UI.WebControls.Label RegisterLinkLabel;
        protected System.Web.UI.WebControls.Label CloseLinkLabel;

        /// <summary>
        /// -1 marks the value as not yet read; ConversionFormatId replaces it on first access.
        /// </summary>
        private int _conversionFormatId = -1;
        private int[] _imageIDs;

        private DataObjectList _images;

        /// <summary>
        /// Set only when a row deletion is attempted with a positive id and the delete call returns
        /// without throwing.
        /// </summary>
        protected bool RowWasRemoved;

        /// <summary>
        /// Name of a temporary image file taken from the request; when present, the add path stores
        /// this file instead of the loaded images.
        /// </summary>
        private string TempImage
        {
            get
            {
                return Request[PARAMETER_TEMPIMAGE];
            }
        }

        /// <summary>
        /// Parsed once and cached: a missing or non-numeric value becomes 0, so "abc" gives 0,
        /// which selects the original-image path. A parsed value of -1 equals the sentinel and is
        /// therefore re-read on each access.
        /// </summary>
        private int ConversionFormatId
        {
            get
            {
                if (_conversionFormatId == -1)
                {
                    _conversionFormatId = 0;
                    if(Request[PARAMETER_CONVERSIONFORMATID] != null)
                    {
                        try
                        {
                            _conversionFormatId = Int32.Parse(Request[PARAMETER_CONVERSIONFORMATID]);
                        }
                        catch (Exception)        {}
                    }
                }
                return _conversionFormatId;
            }
        }

        /// <summary>
        /// Rebuilt from every value of the image-id query parameter on each access, so two values 4
        /// and 9 give {4, 9}; with no parameter the array is empty, which makes Page_Load skip the
        /// add path.
        /// </summary>
        private int[] ImageIDs
        {
            get
            {
                if (Request[PARAMETER_IMAGEID] != null)
                {
                    string[] tempImageIDs = Request.QueryString.GetValues(PARAMETER_IMAGEID);
                    _imageIDs = new int[tempImageIDs.Length];
                    for (int i = 0;i < tempImageIDs.Length;i++)
                    {
                        _imageIDs[i] = StringUtil.ToInt32(tempImageIDs[i]);
                    }
                }
                else
                {
                    _imageIDs = new int[0];
                }
                return _imageIDs;
            }
        }

        /// <summary>
        /// Loads each id in ImageIDs through DataFactory once and caches the list; the
        /// converted-image path later changes FormatInfo and Filename on these same objects before
        /// adding them as rows.
        /// </summary>
        private DataObjectList Images
        {
            get
            {
                if (_images == null)
                {
                    _images = new DataObjectList();
                    foreach( int imageId in ImageIDs)
                    {
                        DataObject imageObject;
                        DataFactory.Instance.GetDataObject(imageId, out imageObject);
                        _images.Add(imageObject);
                    }
                }
                return _images;
            }
        }

        #region Events

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Without shopping rights Page_Load changes nothing on the page.
            if(IsShoppingAlbumRight)
            {
                /*  REMOVE A ROW  */
                if (Request.QueryString[PARAMETER_REMOVE_ORDERROW] != null)
                {
                    try
                    {
                        // A non-numeric id becomes 0 and is ignored by the check below; if the
                        // delete throws, RowWasRemoved stays false.
                        int rowId = StringUtil.ToInt(Request.QueryString[PARAMETER_REMOVE_ORDERROW], 0);
                        if (rowId > 0)
                        {
                            // The row is deleted within the currently active order.
                            ImageUtil.DeleteShoppingOrderRow(rowId, ActiveOrderId);
                            RowWasRemoved = true;
                        }
                    }
                    catch {}
                }

                /*  ADD A ROW  */
                if (ImageIDs.Length > 0)
                {
                    // Rows need an order, so one is created for the current user when none is
                    // active, and its id becomes ActiveOrderId.
                    if (ActiveOrderId <= 0)
                    {
                        int orderId;
                        ImageUtil.AddShoppingOrder(CurrentUser, out orderId);
                        ActiveOrderId = orderId;
                    }

                    /* Add Temp Image */
                    if (TempImage != null)
                    {
                        DataObject file;
                        // Only the first image id is used here; if it loads no object, a new
                        // DataObject is built around the temporary file name.
                        DataFactory.Instance.GetDataObject(ImageIDs[0], out file);
                        if (file == null)
                        {
                            file = new DataObject(0, 0, CurrentUser.Name, DateTime.Now, null, 0, TempImage, 0, null, null);
                        }
                        file.IsTempImage = true;
                        file.Filename = TempImage;
                        // On a dedicated server the image web service reads the temporary file's
                        // format using the session id; otherwise DataFactory reads it from
                        // temporary storage for the current user.
                        if (DataFactory.WebServiceIsOnDedicatedServer)
                        {
                            file.FormatInfo = ImageService.GetImageInformation(TempImage, true, Session.SessionID);
                        }
                        else
                        {
                            file.FormatInfo = DataFactory.Instance.ImageServiceGetImageInformation(TempImage, ImageStorageTypes.Temporary, CurrentUser);
                        }
                        // A temporary image is added with conversion format 0.
                        ImageUtil.AddShoppingOrderRow(file, 0, ActiveOrderId, CurrentUser, Session.SessionID);
                    }

                    /* Add converted image */
                    else if (ConversionFormatId > 0)
                    {
                        string imagePath;
                        DataObjectFormatInformation formatInformation;
                        System.IO.FileInfo tempFile;
                        foreach (DataObject image in Images)
                        {
                            // Each image is converted to a file first; the row then points at that
                            // file, and its format info describes the converted result rather than
                            // the stored original.
                            tempFile = ImageUtil.ConvertDataObject(ConversionFormatId, image.Id);
                            imagePath = tempFile.FullName;
                            if (DataFactory.WebServiceIsOnDedicatedServer)
                            {
                                formatInformation = ImageService.GetImageInformation(imagePath, false, Session.SessionID);
                            }
                            else
                            {
                                formatInformation = ImageUtil.GetImageInformation(ConversionFormatId, image.Id);
                            }
                            image.FormatInfo = formatInformation;
                            image.Filename = tempFile.FullName;
                            ImageUtil.AddShoppingOrderRow(image, ConversionFormatId, ActiveOrderId, CurrentUser, Session.SessionID);
                        }

                    }

                    /* Add orginal image */
                    else if(ConversionFormatId == 0)
                    {
                        // Original images are added with ConversionFormatId 0. A negative value
                        // matches none of the three branches, so no rows are added, but the
                        // redirect below still happens.
                        foreach (DataObject image in Images)
                        {
                            ImageUtil.AddShoppingOrderRow(image, ConversionFormatId, ActiveOrderId, CurrentUser, Session.SessionID);
                        }
                    }

                    if (!IsApplicationInShoppingMode)
                    {
                        ActiveOrderId = ActiveOrderId;
                    }
                    // Redirecting with endResponse true stops this request, so the render code in
                    // the else branch never runs after an add. The target URL carries only
                    // ApplicationMode, so reloading it does not add the rows again.
                    Response.Redirect("shoppingcart.aspx?ApplicationMode=" + ((int)ApplicationMode), true);
                }
                else
                {
                    Classes.Data.ShoppingOrder order;
                    // Without image ids, the page shows the user's active order as read from
                    // DataFactory.
                    DataFactory.Instance.GetActiveOrder(CurrentUser, out order);
                    if (order == null)
                    {
                        // With no active order, the headline label emits a script that calls
                        // closeShoppingCart, and the empty message replaces the order panel.
                        HeadLineLabel.Text = "<script type='text/javascript'>closeShoppingCart();</script>";
                        EmptyLabel.Visible = true;
                        ActiveOrderLabel.Visible = false;
                    }
                    else
                    {
                        HeadLineLabel.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/HeadLine")
                            + "&nbsp;&nbsp;(" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/Order") + "&nbsp;"
                            + order.Id + "&nbsp;&nbsp;-&nbsp;&nbsp;" + order.CreateDate + ")";

                        NumOfFilesHeadLineLabel.Text
                            = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/NumOfFilesHeadLine");
                        NumOfFilesLabel.Text = order.NrOfFiles + "";
                        RemoveLinkLabel.Text = "<a href=\"javascript:removeOrderRow();\">[" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/RemoveLink") + "]</a>";
                        // The show link passes this order's id to showOrder.aspx; the register
                        // link takes no id.
                        ShowLinkLabel.Text = "<a href=\"javascript:redirect('showOrder.aspx?orderId=" + order.Id + "');\" >[" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/ShowLink") + "]</a>";
                        RegisterLinkLabel.Text = "<a href=\"javascript:redirect('finishOrder.aspx');\">[" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/RegisterLink") + "]</a>";
                        CloseLinkLabel.Text = "<a href=\"javascript:closeShoppingCart();\">[" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/CloseLink") + "]</a>";
                        ShoppingOrderRowList rows = order.OrderRows;
                        string select = "<select name=\"selectOrderRows\">";
                        string selectValue = "";
                        // Each order row becomes one option valued by its row id. It is labelled
                        // with its HTML-encoded title plus a format name: -1 shows the
                        // modified-format text, 0 the original-format text, and any other id the
                        // row's own conversion format name. For example, row 12 titled Sea with
                        // format 0 gives option 12 labelled with Sea and the original-format text.
                        if (rows.Count > 0)
                        {
                            foreach (ShoppingOrderRow row in rows)
                            {
                                if (row.ConversionFormatId == -1)
                                {
                                    selectValue = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/ModifiedFormatName");
                                }
                                else if (row.ConversionFormatId == 0)
                                {
                                    selectValue = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/OrginalFormatName");
                                }
                                else
                                {
                                    selectValue = row.ConversionFormatName;
                                }
                                select = select + "<option value=" + row.Id + ">" + Server.HtmlEncode(row.Title) + " (" + selectValue + ")</option>";
                            }
                        }
                        else
                        {
                            // An empty order still gets one option with value 0, which the removal
                            // code above ignores because it only deletes positive ids.
                            select = select + "<option value=\"0\">" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/EmptyOrder") + "</option>";
                        }
                        select = select + "</select>";
                        SelectListLabel.Text = select;
                    }
                }
            }
        }
        #endregion Events

        #region OnInit
        /// <summary>
        /// Initializes control and component details.
        /// </summary>
        /// <param name="e"></param>
        override protected void OnInit(EventArgs e)
        {
            // The Load handler is attached before base.OnInit runs.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initializes control and component details.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion OnInit
    }
}
