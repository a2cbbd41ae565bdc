/*
 * An edit page that shows one shopping order with its rows, and lets the user remove rows, resume
 * the order or delete it. Query values and the order are read lazily through properties and cached
 * in fields, where -1 or null means "not read yet". Page_Load either deletes the requested rows
 * and redirects back with a flag, or sets up the buttons from the order status. With shopping
 * album rights it also renders the order summary and one HTML block per row. The resume and delete
 * handlers register script that updates the shopping cart in the parent frame.
 */
using System;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Edit
{
	public class ShowOrder : EditBaseForm
	{
		#region Private variables
		/// <summary>
		/// OrderID converts the request value with 0 as the fallback. Because 0 is not below zero,
		/// that result is cached too.
		/// </summary>
		private int _orderID = -1;
		private int[] _orderRowIDs;
		private int _appMode = -1;
		private ShoppingOrder _order;
		private int _status = -1;
		protected System.Web.UI.WebControls.Label OrderLabel;
		protected System.Web.UI.WebControls.Label lblOrderInfo;
		protected System.Web.UI.WebControls.Button resumeButton;
		protected System.Web.UI.WebControls.Button deleteButton;
		private string _helpUrl;
		#endregion
		#region Properties
		protected int OrderID
		{
			get
			{
				if(_orderID<0)
				{
					_orderID = Se.AlteTec.StringUtil.ToInt32(Request[PARAMETER_ORDERID], 0);
				}
				return _orderID;
			}
		}
		private int[] OrderRowIDs
		{
			get
			{
				if(_orderRowIDs==null)
				{
					// There is one entry per orderRowId occurrence in the query string, and each
					// is converted with 0 as the fallback.
					string[] _orderRowIDs_str = Request.QueryString.GetValues(PARAMETER_ORDER_ROWID);
					_orderRowIDs = new int[_orderRowIDs_str.Length];
					for(int i=0;i<_orderRowIDs_str.Length;i++)
					{
						_orderRowIDs[i] = Se.AlteTec.StringUtil.ToInt32(_orderRowIDs_str[i], 0);
					}
				}
				return _orderRowIDs;
			}
		}
		protected int AppMode
		{
			get
			{
				// The query is read only when the parameter is present, so AppMode stays -1
				// without it. A negative conversion result, such as -1 from a non-numeric value,
				// uses the page's ApplicationMode instead.
				if(_appMode<0 && Request[PARAMETER_APPLICATIONMODE]!=null)
				{
					_appMode = Se.AlteTec.StringUtil.ToInt32(Request[PARAMETER_APPLICATIONMODE], -1);
					if(_appMode<0)
					{
						_appMode = (int)ApplicationMode;
					}
				}

				return _appMode;			
			}
		}
		private ShoppingOrder Order
		{
			get
			{
				if(_order==null)
				{
					// If no order is found, _order stays null and the lookup runs again on the
					// next access.
					ImageStoreNET.Classes.Data.DataFactory.Instance.GetOrder(OrderID, out _order);
				}
				return _order;
			}
		}
		protected int Status
		{
			get
			{
				// Status stays -1 while the order is missing.
				if(_status<0 && Order!=null)
				{
					_status = Order.Status;
				}
				return _status;
			}
		}
		protected string HelpUrl
		{
			get
			{
				if(_helpUrl==null)
				{
					_helpUrl = HelpBaseUrl + "FunctionHelp/ViewOrder.htm";
				}
				return _helpUrl;
			}
		}
		
		protected string FilesCanNotBeRemovedFromOrder
		{
			get{ return EPiTranslate("FilesCanNotBeRemovedFromOrder"); }
		}
		protected string FilesCanNotBeDownloadedFromOrder
		{
			get{ return EPiTranslate("FilesCanNotBeDownloadedFromOrder"); }
		}
		protected bool OrderRowWasRemoved
		{
			get { return Request["orderRowWasRemoved"]!=null; }
		}

		#endregion

		private void Page_Load(object sender, EventArgs e)
		{
			// Response.Redirect with true ends the response, so no rendering follows a removal.
			// The orderRowWasRemoved flag in the new URL is what OrderRowWasRemoved reads.
			if(IsShoppingAlbumRight && Request[PARAMETER_REMOVE_ORDERROW]!=null && Request[PARAMETER_REMOVE_ORDERROW].Equals("true"))
			{
				RemoveOrderRows();
				Response.Redirect("ShowOrder.aspx?orderId="+OrderID+"&ApplicationMode="+AppMode+"&orderRowWasRemoved=true", true);
			}
			else
			{
				ShoppingOrder order;
				// This is a separate lookup from the cached Order property, so the same id is
				// fetched twice.
				ImageStoreNET.Classes.Data.DataFactory.Instance.GetOrder(OrderID, out order);

				// Only status 1 shows the buttons, and an already active order hides Resume.
				if(order != null && order.Status == 1)
				{
					resumeButton.Text = Translate("/ImageStoreEPi/EditImageStore/Toolbar/OrderResume");
					deleteButton.Text = Translate("/ImageStoreEPi/EditImageStore/Toolbar/OrderDelete");

					if(order.Active)
					{
						resumeButton.Visible = false;
					}
				}
				else
				{
					resumeButton.Visible = false;
					deleteButton.Visible = false;
				}

				// Check access
				if(IsShoppingAlbumRight)
				{
					// Render orderinfo
					if(OrderID>0 && Order!=null)
					{
						RenderOrderInfo();

						ShoppingOrderRowList rowList = Order.OrderRows;
                        string orderRowsHtml = "";
	
						for(int i=0; i<rowList.Count; i++)
						{
							string formatName;
							// -1 shows the translated "modified" label, 0 the "original" label,
							// and any other id the row's own format name.
							if(rowList[i].ConversionFormatId==-1)
							{
                                formatName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/ModifiedFormatName");
							}
							else if(rowList[i].ConversionFormatId==0)
							{
								formatName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/OrginalFormatName");
							}
							else
							{
								formatName = rowList[i].ConversionFormatName;
							}

							string baseUrl = ShoppingBasePath + Order.Id + "/";
							// Image rows use their stored thumbnail under
							// ShoppingBasePath/orderId/. UrlEncode turns spaces into '+', and the
							// Replace makes them %20. For example, "my pic.jpg" becomes
							// "my%20pic.jpg"; a literal '+' was already encoded as %2B, so it is
							// unaffected.
							string thumbnailUrl = (rowList[i].FormatInfo != null && rowList[i].FormatInfo.IsImage) ? 
								baseUrl + System.Web.HttpUtility.UrlEncode(rowList[i].ThumbNailPath).Replace("+", "%20") : 
								ImageStoreNET.Classes.Util.UrlFactory.GetSmallThumbnailUrl(
									rowList[i].ImageOrginalId);

							orderRowsHtml +=  "<span style=\"border: solid gray 1px; padding: 5 5 5 5; float:left;\"><table cellpadding=2 cellspacing=0 border=0 title=\""+Server.HtmlEncode(rowList[i].Title)+"\">"+
								"<tr><td colspan=2 align=center valign=\"middle\" width=\"" +
								ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Width +
								"\" height=\"" +
								ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Height +
								"\"><img border=0 src="+ thumbnailUrl + "></td></tr>"+ 
								"<tr><td colspan=2 align=center>"+Server.HtmlEncode(rowList[i].Title)+"</td></tr>"+
								"<tr><td colspan=2 align=center><i>"+Server.HtmlEncode(formatName)+"</i></td></tr>";

							if(rowList[i].FormatInfo!=null)
							{
								orderRowsHtml += RenderImageFormat(rowList[i].FormatInfo);				
							}
							else
							{
								orderRowsHtml += "<tr><td colspan=\"2\">"+Server.HtmlEncode(rowList[i].Title)+"</td></tr>";
							}
							// The link reloads this page with removeOrderRow=true and a single
							// orderRowId, which the first branch of Page_Load handles.
							orderRowsHtml += "<tr><td colspan=\"2\"><a href=\"javascript:location='ShowOrder.aspx?orderRowId="+rowList[i].Id+"&removeOrderRow=true&orderId="+OrderID+"';\">"+this.Translate("/ImageStoreEPi/EditImageStore/Toolbar/OrderItemDelete")+"</a></td></tr>";
							orderRowsHtml += "</table></span>";
						}
                        OrderLabel.Text = orderRowsHtml;
					}
				}
				else
				{
					this.OrderLabel.Text = "No access";
				}
			}
		}

		/// <summary>
		/// Builds six label and value table rows from the format information. File size is
		/// formatted through DataFactory.ConvertFileSize.
		/// </summary>
		static string RenderImageFormat(DataObjectFormatInformation formatInfo)
		{
            string orderDataRowHtml = "";

            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/FormatName")+":</b></td><td>"+formatInfo.Format+"</td></tr>";
            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Width")+":</b></td><td>"+formatInfo.Width+"</td></tr>";
            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Height")+":</b></td><td>"+formatInfo.Height+"</td></tr>";
            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Filesize")+":</b></td><td>"+DataFactory.ConvertFileSize(formatInfo.FileSize)+"</td></tr>";
            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Depth")+":</b></td><td>"+formatInfo.Depth+"</td></tr>";
            orderDataRowHtml += "<tr><td><b>"+TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/Resolution")+":</b></td><td>"+formatInfo.Resolution+"</td></tr>";
            return orderDataRowHtml;
		}

		private void RemoveOrderRows()
		{
			// Each id, including a fallback 0, is deleted against the current OrderID.
			foreach(int rowId in OrderRowIDs)
			{
				ImageStoreNET.Classes.Util.ImageUtil.DeleteShoppingOrderRow(rowId, OrderID);
			}
		}	

		private void RenderOrderInfo()
		{
			this.lblOrderInfo.Text = "";
			
			this.lblOrderInfo.CssClass = "IV-InfoMessage";

			string orderInfoHtml = @"<table>
<tr>
	<td><b>" + EPiTranslate("OrderID") + @":</b></td>
	<td>" + Order.Id + @"</td>
</tr>
<tr>
	<td><b>" + EPiTranslate("User") + @":</b></td>
	<td>" + (Order.User != null ? Order.User.Name : "<i>unknown</i>") + @"</td>
</tr>
<tr>";
			
			// Status 3 and above shows the zipped size; lower statuses show the unzipped size and
			// the next batch date.
			if(Order.Status>=3)
				orderInfoHtml+=	@"<td><b>" +  EPiTranslate("ZippedSize") + @":</b></td>
	<td>" + OrderList.GetZipSize(Order.ZipSize) + @"</td>";
			else
				orderInfoHtml+=@"<td><b>" +  EPiTranslate("UnzippedSize") + @":</b></td>
	<td>" + OrderList.GetZipSize(Order.UnZippedSize) + @"</td>";
			
			orderInfoHtml+=@"
</tr>
<tr>
	<td><b>" + EPiTranslate("NumberOfFiles") + @":</b></td>
	<td>" + Order.NrOfFiles + @"</td>
</tr>
<tr>
	<td><b>" + EPiTranslate("Created") + @":</b></td>
	<td>" + Order.CreateDate + @"</td>
</tr>";
			if(Order.Status<3)
				orderInfoHtml+=@"<tr>
	<td><b>" + EPiTranslate("NextProcessBatch") + @":</b></td>
	<td>" + DataFactory.Instance.NextShoppingJobDate + @"</td>
</tr>";

			if(Order.SendCD)
			{
				orderInfoHtml+=@"
<tr>
	<td valign=""top""><b>" + EPiTranslate("DeliveryAddress") + @":</b></td>
	<td>" + Server.HtmlEncode(Order.DeliveryAdress).Replace("\r\n", "<br>").Replace("\n", "<br>").Replace("\r", "<br>") + @"</td>
</tr>";
			}
			orderInfoHtml+=@"
</table>";

			this.lblOrderInfo.Text = orderInfoHtml;
		}

		private string EPiTranslate(string key)
		{
			// The key is appended to the ShowOrder translation path and the result is HTML-encoded
			// so it can go straight into markup.
			return Server.HtmlEncode(ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Shopping/ShowOrder/" + key));
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so that Page_Load is attached before the Load event
			// fires.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected void ResumeOrderButtonClick(object o, EventArgs e)
		{
			// Set order as active
			ImageStoreNET.Classes.Data.DataFactory.Instance.SetActiveOrderId(CurrentUser.Name, OrderID);

			// Script to reload ShoppingCart
			string script = @"<script type='text/javascript'>
					
					var sc = parent.document.getElementById('shoppingCart');
					sc.style.display = 'none';
					sc.innerHTML = '<iframe src=""../edit/ShoppingCart.aspx"" name=""OrderFrame"" id=""OrderFrame"" frameborder=""0"" width=""100%"" height=""40"" scrolling=""No"" ></iframe>';
					sc.style.display = '';
					</script>";

         
			// The script hides the cart, replaces its content with a fresh ShoppingCart.aspx
			// iframe and shows it again, which forces the cart to reload.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ShowShoppingCart", script);
			
		}

		protected void DeleteOrderButtonClick(object o, EventArgs e)
		{
			// Check for active order
			int active;
			// If the deleted order is the user's active one, the script also hides the parent's
			// shopping cart before it navigates to orderlist.aspx.
			ImageStoreNET.Classes.Data.DataFactory.Instance.GetActiveOrderId(CurrentUser, out active);
			string script = "<script type='text/javascript'>";
			if(active == OrderID)
			{
				script += "parent.document.getElementById('shoppingCart').style.display = 'none';";
			}

			script += "window.location = 'orderlist.aspx'";
			script += "</script>";
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ShowShoppingCart", script);			

			// Delete order
			ImageStoreNET.Classes.Util.ImageUtil.DeleteShoppingOrder(OrderID);
		}
	}
}
