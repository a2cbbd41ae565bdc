/*
 * Renders the shopping order page as hand-built HTML table rows placed in labels: one list of the
 * current user's orders and, for users with shopping-album admin rights, a second admin list.
 * Page_Load first applies actions requested in the query string: it finishes one order, deletes
 * the listed orders and reloads other frames. It then fills the headlines and both lists for the
 * status taken from the request. Frame reloads are written as script text into ReloadLabel, so the
 * order of writes to that label decides which scripts reach the browser. The add button creates a
 * new order and registers script that points the cart frame and this page at it.
 */
namespace ImageStoreNET.Edit
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
    using ImageStoreNET.Classes.Data;
    using ImageStoreNET.Classes.Util;
    using RightsType = ImageStoreNET.Classes.Data.RightsType;
    using Se.AlteTec;
    using ImageStoreNET.Classes;
    using MeridiumWebTools = Se.AlteTec;
    using Se.AlteTec.IO;

	public class OrderList : EditBaseForm
	{
		/// <summary>
		/// Order status received
		/// </summary>
		private const Int32 StatusFinished = 4;   // finished, received

        #region Labels/controls

        protected Label OrderLabel;
        protected Label OrderHeadlineLabel;
        protected Label AdminLabel;
        protected Label AdminOrderHeadlineLabel;
        protected Label AdminOrderLabel;
        protected Label ReloadLabel;

        protected System.Web.UI.WebControls.Button btnAdd;
        protected Label TranslateAdressLabel;
        protected Label TranslateAdminAdressLabel;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate5;

        #endregion

        #region Scriptable properties

        /// <summary>
        /// msg_ConfirmDeleteOrder
        /// </summary>
        private string _deleteOrderConfirmMessage;
        /// <summary>
        /// The translation is looked up on first access and cached in the field for the life of
        /// this page instance, which is one request; the message properties below follow the same
        /// pattern.
        /// </summary>
        public string DeleteOrderConfirmMessage
        {
            get
            {
                if (_deleteOrderConfirmMessage == null)
                {
                    _deleteOrderConfirmMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/ConfirmDeleteMessage");
                }
                return _deleteOrderConfirmMessage;
            }
        }

        /// <summary>
        /// msg_OrderNotReadyForDownload
        /// </summary>
        private string _orderNotReadyForDownload;
        protected string OrderNotReadyForDownload
        {
            get
            {
                if (_orderNotReadyForDownload == null)
                {
                    _orderNotReadyForDownload = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageOrderNotReadyForDownload");
                }
                return _orderNotReadyForDownload;
            }
        }

        /// <summary>
        /// msg_ActiveOrderWillNotBeRemoved
        /// </summary>
        private string _activeOrderWillNotBeRemovedMessage;
        protected string ActiveOrderWillNotBeRemovedMessage
        {
            get
            {
                if (_activeOrderWillNotBeRemovedMessage == null)
                {
                    _activeOrderWillNotBeRemovedMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageActiveOrderWillNotBeRemoved");
                }
                return _activeOrderWillNotBeRemovedMessage;
            }
        }

        /// <summary>
        /// msg_ProccessingOrderWillNotBeRemoved
        /// </summary>
        private string _messageProcessingOrderWillNotBeRemoved;
        protected string MessageProcessingOrderWillNotBeRemoved
        {
            get
            {
                if (_messageProcessingOrderWillNotBeRemoved == null)
                {
                    _messageProcessingOrderWillNotBeRemoved = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageProcessingOrderWillNotBeRemoved");
                }
                return _messageProcessingOrderWillNotBeRemoved;
            }
        }

        /// <summary>
        /// msg_CanOnlyResumeOrderIfOwner
        /// </summary>
        private string _messageCanOnlyResumeOrderIfOwner;
        /// <summary>
        /// This and the next two messages pass a second, English text to Translate, which the three
        /// messages above do not.
        /// </summary>
        protected string MessageCanOnlyResumeOrderIfOwner
        {
            get
            {
                if (_messageCanOnlyResumeOrderIfOwner == null)
                {
                    _messageCanOnlyResumeOrderIfOwner = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageCanOnlyResumeOrderIfOwner", "You can only resume your own orders");
                }
                return _messageCanOnlyResumeOrderIfOwner;
            }
        }

        /// <summary>
        /// msg_OrderCanNotBeResumed
        /// </summary>
        private string _messageOrderCanNotBeResumed;
        protected string MessageOrderCanNotBeResumed
        {
            get
            {
                if (_messageOrderCanNotBeResumed == null)
                {
                    _messageOrderCanNotBeResumed = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageOrderCanNotBeResumed", "This order can not be resumed");
                }
                return _messageOrderCanNotBeResumed;
            }
        }

        /// <summary>
        /// msg_NoRemovableOrdersWasSelected
        /// </summary>
        private string _messageNoRemovableOrdersWasSelected;
        protected string MessageNoRemovableOrdersWasSelected
        {
            get
            {
                if (_messageNoRemovableOrdersWasSelected == null)
                {
                    _messageNoRemovableOrdersWasSelected = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MessageNoRemovableOrdersWasSelected", "No removable orders was selected");
                }
                return _messageNoRemovableOrdersWasSelected;
            }
        }

        private string _currentUserIdentityUsername;
        /// <summary>
        /// Uses IsNullOrEmpty rather than a null check, so if CurrentUser.Name is empty it is read
        /// again on every access instead of being cached.
        /// </summary>
        protected string CurrentUserIdentityUsername
        {
            get
            {
                if (string.IsNullOrEmpty(_currentUserIdentityUsername))
                {
                    _currentUserIdentityUsername = CurrentUser.Name;
                }
                return _currentUserIdentityUsername;
            }
        }

        private string _help2Url;
        /// <summary>
        /// Built from HelpBaseUrl once per page instance and cached; HelpUrl below works the same
        /// way.
        /// </summary>
        protected string Help2Url
        {
            get
            {
                if (_help2Url == null)
                {
                    _help2Url = HelpBaseUrl + "QuickHelp/CreateOrder.html";
                }
                return _help2Url;
            }
        }

        private string _helpUrl;
        protected string HelpUrl
        {
            get
            {
                if (_helpUrl == null)
                {
                    _helpUrl = HelpBaseUrl + "FunctionHelp/ViewOrders.htm";
                }
                return _helpUrl;
            }
        }

        #endregion

        #region Local properties

        /// <summary>
        /// Returns the array of orders, marked for delete
        /// </summary>
        private int[] _deleteOrderIDs;
        /// <summary>
        /// Every deleteOrder value from the query string as an int, parsed once per request; the
        /// result is never null.
        /// </summary>
        private int[] DeleteOrderIDs
        {
            get
            {
                if (_deleteOrderIDs == null)
                {
                    // GetValues returns all values of a repeated key, e.g.
                    // ?deleteOrder=12&deleteOrder=15 gives {"12","15"}, and null when the key is
                    // absent.
                    String[] orderList = Request.QueryString.GetValues("deleteOrder");
                    if (orderList != null)
                    {
                        _deleteOrderIDs = new Int32[orderList.Length];
                        for (Int32 i = 0; i < orderList.Length; i++)
                        {
                            // 0 is passed as the fallback for a value that does not convert, so
                            // such an entry becomes order id 0 and is still handed to
                            // DeleteShoppingOrder.
                            _deleteOrderIDs[i] = StringUtil.ToInt32(orderList[i], 0);
                        }
                    }
                }
                // An empty array when the key is absent lets Page_Load test Length without a null
                // check, and because the field is then non-null, the query string is not parsed
                // again.
                if (_deleteOrderIDs == null)
                {
                    _deleteOrderIDs = new Int32[0];
                }
                return _deleteOrderIDs;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Generate the orderlist output from the shopping order list object
        /// </summary>
        /// <param name="status"></param>
        private void FillOrderList(int status)
        {
            // Rows are collected in one string and assigned to OrderLabel at the end, so the
            // label's text is replaced, not added to.
            string s = "";
            ShoppingOrderList l = new ShoppingOrderList();
            // The third argument is false here and true in FillAdminOrderList; everything else
            // about the call is the same.
            DataFactory.Instance.GetOrderList(this.CurrentUser, status, false, l);
            for (int i = 0; i < l.Count; i++)
            {
                // Outside shopping mode the active flag is cleared on the loaded order before the
                // row attributes are built, so the row renders without bold and carries
                // IsActive="false".
                if (l[i].Active && !IsApplicationInShoppingMode)
                {
                    l[i].Active = false;
                }
                string statusText;
                // Only an order with status 4 that also has SendCD set gets the CD-sent suffix;
                // status 4 without SendCD shows just the translated status name.
                if (l[i].Status == OrderList.StatusFinished && l[i].SendCD)
                {
                    statusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderStatus/" + l[i].StatusName) + ", "
                        + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/CDSent");
                }
                else
                {
                    statusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderStatus/" + l[i].StatusName);
                }
                // The status name is part of a translation key, so each StatusName value needs a
                // matching entry under OrderStatus.
                s += "<tr" + GetOrderRowClientParameters(l[i]) + " class=\"IV-ListingRow\" unselectable=on>";
                // Active and inactive rows have the same five cells; the active row wraps each
                // value in b tags.
                if (l[i].Active)
                {
                    s += "<td unselectable=on><nobr unselectable=on><b unselectable=on>"
                        + l[i].Id + "</b></nobr></td><td unselectable=on><nobr unselectable=on><b unselectable=on>"
                        + l[i].CreateDate + "</b></nobr></td><td unselectable=on><nobr unselectable=on><b unselectable=on>"
                        + l[i].NrOfFiles + "</b></nobr></td><td unselectable=on><nobr unselectable=on><b unselectable=on>"
                        + statusText + "</b></nobr></td>";
                    // The address cell is written even when CD delivery is off, as a blank, so
                    // each row keeps five cells to match the colspan=5 spacer row.
                    if (DataFactory.Instance.EnableShoppingOrderCD)
                    {
                        // Only the delivery address is HTML-encoded; the id, date, count and
                        // status text are written as they are.
                        s += "<td unselectable=on><b unselectable=on>" + HttpUtility.HtmlEncode(l[i].DeliveryAdress) + "</b></td>";
                    }
                    else
                    {
                        s += "<td unselectable=on>&nbsp;</td>";
                    }
                }
                else
                {
                    s += "<td unselectable=on><nobr unselectable=on>"
                        + l[i].Id + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                        + l[i].CreateDate + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                        + l[i].NrOfFiles + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                        + statusText + "</nobr></td>";
                    if (DataFactory.Instance.EnableShoppingOrderCD)
                    {
                        s += "<td unselectable=on>" + HttpUtility.HtmlEncode(l[i].DeliveryAdress) + "</td>";
                    }
                    else
                    {
                        s += "<td unselectable=on>&nbsp;</td>";
                    }
                }
                // A one-pixel spacer row follows every order row.
                s += "</tr><tr class=\"IV-ListingSpaceRow\" unselectable=on><td colspan=5 class=\"IV-ListingSpaceRow\" unselectable=on><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>";
            }
            OrderLabel.Text = s;
        }

        private void FillAdminOrderList(int status)
        {
            string s = "";
            ShoppingOrderList l = new ShoppingOrderList();
            // Rows here differ from FillOrderList in the extra zip-status cell and in having no
            // bold active row.
            DataFactory.Instance.GetOrderList(this.CurrentUser, status, true, l);
            for (int i = 0; i < l.Count; i++)
            {
                string zipStatusText;
                // The zip counts as finished only when ZipPath is set and the status is above 1,
                // the same test that adds DownloadPath to the row; e.g. status 1 with a path set
                // still reads Ongoing.
                if (l[i].ZipPath != null && l[i].Status > 1)
                {
                    zipStatusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/ZipStatus/Finished");
                    zipStatusText += "&nbsp;" + GetZipSize(l[i].ZipSize);
                }
                else
                {
                    zipStatusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/ZipStatus/Ongoing");
                }
                string statusText;
                if (l[i].Status == OrderList.StatusFinished && l[i].SendCD)
                {
                    statusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderStatus/" + l[i].StatusName)
                        + ", " + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/CDSent");
                }
                else
                {
                    statusText = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderStatus/" + l[i].StatusName);
                }
                s += "<tr" + GetOrderRowClientParameters(l[i]) + " class=\"IV-ListingRow\" unselectable=on>"
                + "<td unselectable=on><nobr unselectable=on>" + l[i].Id + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                + l[i].CreateDate + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                + l[i].NrOfFiles + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                + statusText + "</nobr></td><td unselectable=on><nobr unselectable=on>"
                + zipStatusText + "</nobr></td>";
                if (DataFactory.Instance.EnableShoppingOrderCD)
                {
                    s += "<td unselectable=on>" + HttpUtility.HtmlEncode(l[i].DeliveryAdress) + "</td>";
                }
                else
                {
                    s += "<td unselectable=on>&nbsp;</td>";
                }
                s += "</tr><tr class=\"IV-ListingSpaceRow\" unselectable=on><td colspan=5 class=\"IV-ListingSpaceRow\" unselectable=on><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>";
            }
            AdminOrderLabel.Text = s;
            // Makes the admin block visible; Page_Load calls this method only when the user's
            // ShoppingAlbumAdmin rights value is above 0.
            AdminLabel.Visible = true;
        }

        private void DeleteOrders()
        {
            // Deletes one order per id in DeleteOrderIDs, including any 0 from an unconvertible
            // value. The assignment after the loop replaces any script FinishOrder already wrote
            // to ReloadLabel; both point the menu frame at menu2.aspx, and this one is wrapped in
            // try/catch so a missing frame raises no script error.
            for (int i = 0; i < DeleteOrderIDs.Length; i++)
            {
                ImageUtil.DeleteShoppingOrder(DeleteOrderIDs[i]);
            }
            // Create javascript snippet to reload the menu-album-list
            ReloadLabel.Text = "<script Language=\"JavaScript\">try{parent.parent.frames[\"IS_Menu\"].document.location = \"" + AppendNeccessaryParametersToUrl("menu2.aspx") + "\";}catch(e){}</script>";
        }

        private void FinishOrder(int orderId)
        {
            // Delivers the order, then replaces ReloadLabel's text with a menu reload script;
            // unlike the one in DeleteOrders, this script is not wrapped in try/catch.
            DataFactory.Instance.DeliverOrder(orderId);
            // Create javascript to reload the menu-album-list
            ReloadLabel.Text = "<script Language=\"JavaScript\">parent.parent.frames[\"IS_Menu\"].document.location = \"" + AppendNeccessaryParametersToUrl("menu2.aspx") + "\";</script>";
        }

        /// <summary>
        /// Formats a byte count in the largest unit it strictly exceeds, using integer division, so
        /// the number is truncated: 1,572,864 bytes exceeds 1,048,576 and gives "1 Mb", while
        /// exactly 1024 bytes is not above 1024 and gives "1024 bytes".
        /// </summary>
        public static string GetZipSize(long zipSize)
        {
            string size;
            // 1024 * 1024 * 1024 is computed as an int, 1,073,741,824, which still fits, and is
            // widened to long for the comparison.
            if (zipSize > 1024 * 1024 * 1024) // 1024 MB => show GB
            {
                size = (zipSize / (1024 * 1024 * 1024)) + " Gb";
            }
            else if (zipSize > 1024 * 1024) // 1024 kB => show MB
            {
                size = (zipSize / (1024 * 1024)) + " Mb";
            }
            else if (zipSize > 1024) // 1024 bytes => show kB
            {
                size = (zipSize / 1024) + " Kb";
            }
            else   // show bytes
            {
                size = zipSize + " bytes";
            }
            return size;
        }

        /// <summary>
        /// Builds the attribute string for one order row: click, double-click and context-menu
        /// handler calls that pass the order id, plus id, status, active flag and user name as
        /// attributes for the client script.
        /// </summary>
        private static string GetOrderRowClientParameters(ShoppingOrder order)
        {
            string rowParams = " onclick=\"selectOrder( this, " + order.Id + " )\"";
            rowParams += " id=\"" + order.Id + "\"";
            rowParams += " style=\"cursor: hand;\"";
            rowParams += " OrderStatus=\"" + order.Status + "\"";
            rowParams += " IsActive=\"" + (order.Active ? "true" : "false") + "\"";
            rowParams += " ondblclick=\"orderView()\"";
            rowParams += " oncontextmenu=\"contextMenuOnObject( this, " + order.Id + " )\"";

            // DownloadPath is added only when the zip exists and the status is above 1, the same
            // rule FillAdminOrderList uses for showing the zip as finished.
            if (order.ZipPath != null && order.Status > 1)
            {
                rowParams += " DownloadPath=\"" + UrlFactory.GetOrderUrl(order.Id, 0, null, true) + "\"";
            }
            rowParams += " Username=\"" + order.Username + "\"";
            rowParams += " OrderStatus=\"" + order.Status + "\"";
            return rowParams;
        }

        #endregion

        #region Protected methods

        private int _status = 0;

        /// <summary>
        /// Each read parses the request again. The album id parameter is tried first, and
        /// orderStatus overrides it when it converts. The previous _status is the fallback, so a
        /// failed conversion keeps the last value. Page_Load repeats this parsing with a local
        /// variable instead of using this property.
        /// </summary>
        protected int Status
        {
            get
            {
                _status = StringUtil.ToInt32(Request[PARAMETER_ALBUMID], _status);
                _status = StringUtil.ToInt32(Request["orderStatus"], _status);
                return _status;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Runs on each request, postbacks included, before btnAdd_Click, so on the add postback
        /// the lists are built before the new order exists; the script registered by the click then
        /// reloads the page.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            btnAdd.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/AddOrder");

            // The address column headers follow the same setting as the address cells written by
            // the two list builders.
            if (DataFactory.Instance.EnableShoppingOrderCD)
            {
                TranslateAdressLabel.Visible = true;
                TranslateAdminAdressLabel.Visible = true;
            }
            else
            {
                TranslateAdressLabel.Visible = false;
                TranslateAdminAdressLabel.Visible = false;
            }

            // Without the shopping album right none of the actions below run, and only "No access"
            // is written.
            if (IsShoppingAlbumRight)
            {
                Int32 finishOrderId = 0;
                Int32 status = 0;

                // Same parsing as the Status property: orderStatus wins over the album id
                // parameter when both convert.
                status = StringUtil.ToInt32(Request[PARAMETER_ALBUMID], status);
                status = StringUtil.ToInt32(Request["orderStatus"], status);

                // A finishOrder value that fails Convert.ToInt32 is ignored, leaving finishOrderId
                // at 0, and FinishOrder(0) is still called.
                if (Request.QueryString["finishOrder"] != null)
                {
                    try
                    {
                        finishOrderId = Convert.ToInt32(Request.QueryString["finishOrder"]);
                    }
                    catch
                    {
                        // 
                        // Ignore exceptions
                        //
                    }
                    this.FinishOrder(finishOrderId);
                }

                // Deletion runs after FinishOrder, so its reload script replaces the one
                // FinishOrder set; the two scripts below are appended with += instead.
                if (this.DeleteOrderIDs.Length > 0)
                {
                    this.DeleteOrders();
                }

                if (Request.QueryString["reloadShoppingCart"] != null)      // Reload shoppingcart frame
                {
                    this.ReloadLabel.Text += "<script Language=\"JavaScript\">window.parent.parent.frames[\"IS_Shop\"].document.location = \"" + AppendNeccessaryParametersToUrl("shoppingCart.aspx") + "\";</script>";
                }

                // ReloadMenuAlbum comes from the base page; any non-zero value reloads the menu
                // frame with reloadMenuAlbum=-3.
                if (ReloadMenuAlbum != 0)   // Reload menu, if specified (i.e. unset active order)
                {
                    this.ReloadLabel.Text += "<script Language=\"JavaScript\">window.parent.parent.frames[\"IS_Menu\"].document.location = \"" + AppendNeccessaryParametersToUrl("menu2.aspx?reloadMenuAlbum=-3") + "\";</script>";
                }

                // Set page headlines
                OrderHeadlineLabel.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/MyOrders");
                AdminOrderHeadlineLabel.Text = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/AdminOrders");
                // A status of 0 leaves both headlines without a suffix. Otherwise GetStatusName
                // supplies the name, which is translated under ShoppingAlbumStatus, a different
                // key path than the OrderStatus keys used in the rows.
                if (status > 0)
                {
                    string statusName;
                    ImageStoreNET.Classes.Data.DataFactory.Instance.GetStatusName(status, out statusName);
                    OrderHeadlineLabel.Text += "&nbsp;&nbsp;(" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + statusName) + ")";
                    AdminOrderHeadlineLabel.Text += "&nbsp;&nbsp;(" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbumStatus/" + statusName) + ")";
                }
                // Fill order list
                this.FillOrderList(status);
                // The admin list needs an effective ShoppingAlbumAdmin rights value above 0, on
                // top of the shopping album right checked above.
                if (DataFactory.Instance.GetEffectiveRights(RightsType.ShoppingAlbumAdmin, this.CurrentUser).Value > 0)
                {
                    this.FillAdminOrderList(status);
                }
            }
            else
            {
                OrderLabel.Text = "No access";
            }
        }

        /// <summary> 
        /// Eventhandler, creates a new order and shows it in the shopping cart
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            int orderId;

            // AddShoppingOrder returns the new id through the out parameter, and that id goes into
            // both URLs of the script.
            ImageUtil.AddShoppingOrder(this.CurrentUser, out orderId);

            // Update shopping window with current order
            string script = "var sc = parent.getShoppingCart(); if( sc ){sc.location=\"ShoppingCart.aspx?orderID=" + orderId + "\";}" + System.Environment.NewLine;

            // The cart frame is updated only if parent.getShoppingCart() returns something, and
            // the page then navigates to itself with activeOrderID, rebuilding the lists with the
            // new order. The cast below needs the page to derive from JScriptPage; otherwise it
            // throws InvalidCastException.
            script += "window.location=\"OrderList.aspx" +
                "?activeOrderID=" + orderId + "\";";

            ((Se.AlteTec.Web.UI.JScriptPage)(this.Page)).RegisterClientScriptEndBlock("startOrder", script);
        }

        #endregion

        #region Web Form designer generated code

        /// <summary>
        /// InitializeComponent runs before base.OnInit so the Click and Load handlers are attached
        /// before those events fire; Page_Load and btnAdd_Click are attached only there, so
        /// dropping the call leaves both unwired.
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
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #endregion
    }
}
