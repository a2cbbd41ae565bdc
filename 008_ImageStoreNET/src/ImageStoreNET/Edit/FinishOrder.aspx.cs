/*
 * Code-behind for the last step of a shopping order, where the user confirms the current user's
 * active order. The load handler loads the order into _order and fills captions and summary
 * labels. The finish handler validates the order, hands it to DataFactory for processing and sends
 * the parent frame to the order list. Event handlers are attached in InitializeComponent rather
 * than through markup.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ImageStoreNET.Edit
{
	public class FinishOrder : EditBaseForm
	{
		protected System.Web.UI.WebControls.Label FinishOrderHeadlineLabel;
		protected System.Web.UI.WebControls.Label SendCDLabel;
		protected System.Web.UI.WebControls.Label FinishLabel;
		protected System.Web.UI.WebControls.Label OkMessageLabel;
		protected System.Web.UI.WebControls.Label IdTextLabel;
		protected System.Web.UI.WebControls.Label CreateDateTextLabel;
		protected System.Web.UI.WebControls.Label NumOfFilesTextLabel;
		protected System.Web.UI.WebControls.CheckBox SendCDCheckBox;
		protected System.Web.UI.WebControls.TextBox DeliveryAdressTextBox;
		protected System.Web.UI.WebControls.Button btnFinish;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Button btnShowOrder;
		protected System.Web.UI.WebControls.Label txtValidationError;
		protected System.Web.UI.HtmlControls.HtmlTable tblValidationError;

		private ImageStoreNET.Classes.Data.ShoppingOrder _order;

		private string _helpUrl;

		protected string HelpUrl {
			get {
				if (_helpUrl == null) {
					_helpUrl = HelpBaseUrl + "GeneralHelp.html";
				}
				return _helpUrl;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Without shopping-album rights nothing is filled in and _order stays unloaded.
			if (IsShoppingAlbumRight)
			{
				// The CD option label is shown only when the configuration enables CD delivery.
				SendCDLabel.Visible = ImageStoreNET.Classes.Data.DataFactory.Instance.EnableShoppingOrderCD;
				btnFinish.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/SendButton");
				btnBack.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/BackButton");
				btnShowOrder.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/ShowButton");
				btnBack.Visible = false;
				btnShowOrder.Visible = false;

				ImageStoreNET.Classes.Data.DataFactory.Instance.GetActiveOrder(CurrentUser, out _order);

				FinishOrderHeadlineLabel.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/HeadLine")+"&nbsp;&nbsp;("+ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/Order")+"&nbsp;"+_order.Id+"&nbsp;&nbsp;-&nbsp;&nbsp;"+_order.CreateDate+")";
				IdTextLabel.Text = _order.Id.ToString();
				CreateDateTextLabel.Text = _order.CreateDate+"";
				NumOfFilesTextLabel.Text = _order.NrOfFiles.ToString();
				// An empty order is blocked up front: the send button is disabled and the
				// file-count error is shown.
				if (_order.NrOfFiles == 0)
				{
					btnFinish.Enabled = false;
					txtValidationError.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/ValidationErrorFileCount");
					tblValidationError.Visible = true;
				}
			}
		}

		private void btnFinish_Click(object sender, System.EventArgs e) 
		{
			// Validation messages accumulate; the file-count message ends in "<br>" so that an
			// address message appended after it starts on a new line.
			bool OKSubmit = true;
			tblValidationError.Visible = false;
			if (_order.NrOfFiles == 0)
			{
				txtValidationError.Text = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/ValidationErrorFileCount")+ "<br>";
				tblValidationError.Visible = true;
				OKSubmit = false;
			}

			// CD delivery requires a non-empty delivery address; whitespace alone counts as an
			// address.
			if (SendCDCheckBox.Checked && (DeliveryAdressTextBox.Text.Length == 0))
			{
				txtValidationError.Text += ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/ValidationErrorAdress");
				tblValidationError.Visible = true;
				OKSubmit = false;
			}

			if (OKSubmit)
			{
				_order.DeliveryAdress = DeliveryAdressTextBox.Text;
				_order.SendCD = SendCDCheckBox.Checked;
				ImageStoreNET.Classes.Data.DataFactory.Instance.ProcessOrder(_order);
				// Clearing the active order id means a later shopping action no longer targets the
				// order just processed.
				ActiveOrderId = 0;
				FinishLabel.Visible = false;
				OkMessageLabel.Visible = true;
				((Se.AlteTec.Web.UI.JScriptPage)Page).RegisterClientScriptEndBlock("startOrder", "\r\nvar cart = parent.getShoppingCart();\r\nif( cart ){\r\n\tcart.location = '' + cart.location;\r\n}\r\nparent.location='"+"EditMainFrameset.aspx?showpage=OrderList.aspx&activeOrderID=0';");
			}
		}

		private void btnShowOrder_Click(object sender, System.EventArgs e) 
		{
			Response.Redirect("showOrder.aspx?orderId="+_order.Id);
		}

		private void btnBack_Click(object sender, System.EventArgs e) 
		{
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Load and click handlers are attached
		/// before the page raises those events.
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
			this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.btnShowOrder.Click += new System.EventHandler(this.btnShowOrder_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
