/*
 * Admin page that lists the user conversion formats as HTML table rows and lets an administrator
 * add, edit or delete one. On a first request Page_Load reads the id and command from the query
 * string and keeps the id in view state. It renders the list and, for edit or new, fills the form
 * with the chosen format or a blank one. Add and Update postbacks run ValidateForm, which either
 * shows errors and returns null or builds a ConversionFormat that is saved through DataFactory.
 * Delete refuses formats still in use, and successful saves and deletes redirect to the bare page
 * path.
 */
namespace ImageStoreNET.Admin
{
	using System;
	using System.Web.UI.WebControls;

	using ImageStoreNET.Classes.Data;
	using Se.AlteTec;
	using ImageStoreNET.Classes;

	public class ConversionFormatForm : AdminBaseForm 
	{
		protected System.Web.UI.WebControls.Button btnNew;
		protected System.Web.UI.WebControls.Label lblNewEditTitle;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Panel pnlNewEdit;
		protected System.Web.UI.WebControls.Label lblConversions;
		protected System.Web.UI.WebControls.TextBox txtConversion;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.HtmlControls.HtmlTableRow tblValidationError;
		protected System.Web.UI.WebControls.Label txtValidationError;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
		protected System.Web.UI.HtmlControls.HtmlTableCell Td1;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_Name;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_format;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_width;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_height;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_dpi;
		protected ImageStoreNET.Classes.Web.UI.Translate tr_keepAspectRatio;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate6;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate5;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate7;
		protected System.Web.UI.WebControls.Label lblCategories;
		protected System.Web.UI.WebControls.TextBox tb_name;
		protected System.Web.UI.WebControls.TextBox tb_width;
		protected System.Web.UI.WebControls.TextBox tb_height;
		protected System.Web.UI.WebControls.TextBox tb_dpi;
		protected System.Web.UI.WebControls.TextBox tb_compressionQuality;
		protected System.Web.UI.WebControls.DropDownList dd_imageFormatList;
		protected System.Web.UI.WebControls.CheckBox cb_keepAspectRatio;
		protected System.Web.UI.WebControls.PlaceHolder plhIccProfiles;

		/// <summary>
		/// Prefix joined to every key name this page passes to TranslateClass.Translate.
		/// </summary>
		private const string XML_LANGUAGE_BASE_PATH = "/ImageStoreEPi/ConversionFormatsAdmin/";
		private const string SelectedConversionFormatIDName = "SelectedConversionFormatID";

		/// <summary>
		/// -1 means the id has not been read yet in this request; the getter then loads it once
		/// from view state.
		/// </summary>
		private int _selectedConversionFormatID = -1;
		private int SelectedConversionFormatID
		{
			get 
			{
				if(_selectedConversionFormatID < 0)
				{
					try
					{
						// A missing view state entry converts to 0, and a value that cannot be
						// converted is caught and also becomes 0, so on a postback with nothing
						// stored the page acts as if a new format were being edited.
						_selectedConversionFormatID = (int) Convert.ToInt32(ViewState[SelectedConversionFormatIDName]);
					}
					catch(Exception) 
					{
						_selectedConversionFormatID = 0;
					}
				}
				return _selectedConversionFormatID;
			}
			set 
			{
				_selectedConversionFormatID = value;
				// Writing to view state lets the id chosen on the first GET reach the Update and
				// Delete postbacks.
				ViewState[SelectedConversionFormatIDName] = _selectedConversionFormatID;
			}
		}

		private ConversionFormatList _conversionFormatList = null;
		private ConversionFormatList ConversionFormatList 
		{
			get 
			{
				if(_conversionFormatList == null)
				{
					// Loaded once per page instance and shared by the list rendering, the edit
					// form and nothing else on the page.
					_conversionFormatList = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
				}
				return _conversionFormatList;
			}
		}

		public string DeleteConversionFormatConfirmMessage
		{
			get 
			{
				return TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ConfirmDeleteMessage");
			}
		}

     
		private string _help2Url = null;
		protected string Help2Url
		{
			get 
			{
				if(_help2Url == null) 
				{
					// Built lazily from HelpBaseUrl of the base form and then reused.
					_help2Url = HelpBaseUrl + "FunctionHelp/ConversionFormatAdmin.htm";
				}
				
				return _help2Url;
			}
		}

		protected bool EnableICCProfiles
		{
			get 
			{
				// Read from DataFactory on each access; it decides whether the ICC column, the
				// profile select and the profile value are used.
				return DataFactory.Instance.EnableICCProfiles;
			}
		}

		protected string FormatDropdownClientID
		{
			get 
			{
				return this.dd_imageFormatList.ClientID;
			}
		}

		/// <summary>
		/// Fills the conversion format list
		/// </summary>
		private void FillConversionList(int selectedConversionFormatID) 
		{
			// Rebuilds the rows from scratch as raw HTML in a label. Each row navigates back to
			// this page with command=edit and its id, and the row whose id equals
			// selectedConversionFormatID shows its name in bold.
			lblConversions.Text = "";

			bool epi = EnableICCProfiles;

			//Sort
			ConversionFormatList.SortByTranslatedName();

			for(int i=0; i<ConversionFormatList.Count; i++) 
			{
				ConversionFormat cf = ConversionFormatList[i];
				// A null translation leaves only the format's own name in the cell.
				string translation = TranslateClass.GetTranslatedConversionFormat(cf.ConversionFormatId);

				lblConversions.Text += "<tr style='cursor: hand;' class=\"IV-ListingRow\" ONMOUSEOVER=\"onMouseOver(this)\" ONMOUSEOUT=\"onMouseOut(this)\" ONCLICK=\"document.location.href='" + this.Request.FilePath + "?command=edit&id=" + cf.ConversionFormatId + "';\">\n";
				lblConversions.Text += "<td>" + (selectedConversionFormatID == cf.ConversionFormatId ? "<b>" : "") + Server.HtmlEncode(cf.Name); 
				if(translation != null) 
				{
					lblConversions.Text += " (" + Server.HtmlEncode(translation) + ")"; 
				}
				lblConversions.Text += (selectedConversionFormatID == cf.ConversionFormatId ? "</b>" : "")+"</td>\n";
				lblConversions.Text += "<td>"+ Server.HtmlEncode(ConversionFormatTypeFactory.GetDescription(cf.ConversionFormatType)) +"</td>";
				// Zero or negative numbers render as a non-breaking space, so an empty cell means
				// the value is unset.
				lblConversions.Text += "<td>" + (cf.Width > 0 ? "" + cf.Width : "&nbsp;") + "</td>";
				lblConversions.Text += "<td>" + (cf.Height > 0 ? "" + cf.Height : "&nbsp;") + "</td>";
				lblConversions.Text += "<td>" + (cf.DPI > 0 ? "" + cf.DPI : "&nbsp;") + "</td>";
				lblConversions.Text += "<td>" + (cf.CompressionQuality > 0 ? "" + cf.CompressionQuality : "&nbsp;") + "</td>";
				lblConversions.Text += "<td><input type='checkbox' disabled='yes'" + (cf.KeepAspectRatio ? " checked" : "" ) +"></td>";
                
				// The ICC profile column is added only when profiles are enabled and shows the
				// profile's display name.
				if (epi)
				{
					lblConversions.Text += "<td>" + (cf.ICCProfile != null ?new ICCProfile(cf.ICCProfile).DisplayName : "&nbsp;") + "</td>";					
				}								

				// A one-pixel spacer row spanning 7 columns follows each data row.
				lblConversions.Text += "</tr><tr class=\"IV-ListingSpaceRow\"><td colspan=7 class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>\n";
			}
		}

		private void FillForm(int conversionFormatID) 
		{
			ConversionFormat conversionFormat;
			// Id 0 yields a blank JPEG default with zero sizes and aspect ratio kept; any other id
			// is looked up in the cached list.
			if(conversionFormatID == 0) 
			{
			    conversionFormat = new ConversionFormat(0, "", ConversionFormatTypes.Jpeg, 0, 0, 0, true, false, false);
			} 
			else 
			{
			    conversionFormat = ConversionFormatList.GetConversionFormatByConversionFormatId(conversionFormatID);
			}

			tb_name.Text = conversionFormat.Name;
			// A value of 0 shows as empty text, which ValidateForm reads back as 0, so unset
			// values round-trip.
			tb_height.Text = conversionFormat.Height > 0 ? "" + conversionFormat.Height : "";
			tb_width.Text = conversionFormat.Width > 0 ? "" + conversionFormat.Width : "";
			tb_dpi.Text = conversionFormat.DPI > 0 ? "" + conversionFormat.DPI : "";
			tb_compressionQuality.Text = conversionFormat.CompressionQuality > 0 ? "" + conversionFormat.CompressionQuality : "";

			cb_keepAspectRatio.Checked = conversionFormat.KeepAspectRatio;

			// The dropdown is rebound on every call, and the loop selects the first item whose
			// value maps to the format's type, leaving the default selection when none matches.
			dd_imageFormatList.Items.Clear();
			dd_imageFormatList.DataSource = ConversionFormatTypeFactory.ConversionFormatDescriptions;
			dd_imageFormatList.DataBind();
			for(int i=0; i<dd_imageFormatList.Items.Count; i++)
			{
				if(ConversionFormatTypeFactory.GetConversionFormatType(dd_imageFormatList.Items[i].Value) == conversionFormat.ConversionFormatType)
				{
					dd_imageFormatList.SelectedIndex = i; 
					break;
				}
			}
            
			if (EnableICCProfiles)
			{
				if(conversionFormat.ICCProfile != null) 
				{
					// With a profile set the type dropdown is disabled, since ValidateForm forces
					// JPEG whenever a profile is chosen.
					dd_imageFormatList.Enabled = false;
				}

				// The select is written as literal HTML named ICCProfile, so its value returns
				// only through Request["ICCProfile"]. The empty first option means no profile.
				string sel = "<select size=\"1\" name=\"ICCProfile\" onchange=\"toggleIccProfileFormat(this)\"><option value=\"\"></option>";
				ICCProfileList icp = DataFactory.Instance.ICCProfiles;
				foreach(ICCProfile profil in icp)
				{
                    sel += "<option value=\"" + profil.Filename + "\"";

					if(profil.Filename.Equals(conversionFormat.ICCProfile))
					{
						sel += " selected";
					}
					sel += ">" + profil.DisplayName + "</option>";
				}
				sel += "</select>";
				plhIccProfiles.Controls.Add(new System.Web.UI.LiteralControl(sel));
			}
		}
        
		private ConversionFormat ValidateForm() 
		{
			// Errors are collected as list items; any entry makes the method return null instead
			// of a format.
			string errorMessage = "";
			txtValidationError.Text = "";
			txtValidationError.Visible = false;
			tblValidationError.Visible = false;
            
			int height = 0; 
			int width = 0;
			int dpi = 0;

			// Check name
			if(tb_name.Text.Trim().Length <= 0 || tb_name.Text.Length > 50)
			{
				errorMessage += "<li>" + TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorValidatingName") + "</li>\n";
			}

			ConversionFormatTypes cft = ConversionFormatTypeFactory.GetConversionFormatType(dd_imageFormatList.SelectedItem.ToString());
			// An item that maps to Unknown is reported as an error.
			if(cft == ConversionFormatTypes.Unknown)
			{
				errorMessage += "<li>" + TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorValidatingFormat") + "</li>\n";
			}

			// Empty size fields stay 0 (unset); text such as "12px" fails Int32.Parse and adds the
			// height error.
			if(tb_height.Text.Trim().Length > 0)
			{
				try
				{
					height = Int32.Parse(tb_height.Text);
				}
				catch(Exception) 
				{
					errorMessage += "<li>" + TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorValidatingHeight") + "</li>\n";
				}
			}

			if(tb_width.Text.Trim().Length > 0)
			{
				try
				{
					width = Int32.Parse(tb_width.Text);
				}
				catch(Exception) 
				{
					errorMessage += "<li>" + TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorValidatingWidth") + "</li>\n";
				}
			}

			if(tb_dpi.Text.Trim().Length > 0)
			{
				try
				{
					dpi = Int32.Parse(tb_dpi.Text);
				}
				catch(Exception) 
				{
					errorMessage += "<li>" + TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorValidatingDPI") + "</li>\n";
				}
			}

			string ICCProfile = null;
			if(EnableICCProfiles)
			{
				// Read from the raw form field, because the profile select is a literal and not a
				// server control; blank or whitespace counts as no profile.
				ICCProfile = Request["ICCProfile"];
				if(ICCProfile == null || ICCProfile.Trim().Length == 0)
				{
					ICCProfile = null;
				}
				else
				{
					// Icc profiles only works for JPG
					cft = ConversionFormatTypes.Jpeg;
				}
			}
            
			// Compression quality adds no error; StringUtil.ToInt is given 0 as its default.
			int compressionQuality = StringUtil.ToInt(tb_compressionQuality.Text, 0);
            
			if(errorMessage.Length > 0)
			{
				txtValidationError.Text = errorMessage;
				txtValidationError.Visible = true;
				tblValidationError.Visible = true;
				if(EnableICCProfiles)
				{
					// The literal select is not kept across postbacks, so it is rebuilt here with
					// the posted profile selected so the redisplayed form keeps the user's choice.
					plhIccProfiles.Controls.Add(new System.Web.UI.LiteralControl(BuildICCProfileSelect(ICCProfile)));
				}
				return null;
			}
            
            
			// The id comes from view state: 0 for a new format, the edited id for an update.
			ConversionFormat cf = new ConversionFormat(SelectedConversionFormatID, tb_name.Text, 
				cft , height, width, dpi, cb_keepAspectRatio.Checked, false, false, ICCProfile, compressionQuality, 0m);

			return cf;
		}

		/// <summary>
		/// Builds the same profile select markup as FillForm, marking the option whose file name
		/// equals selectedProfile.
		/// </summary>
		private string BuildICCProfileSelect(string selectedProfile)
		{
			string sel = "<select size=\"1\" name=\"ICCProfile\" onchange=\"toggleIccProfileFormat(this)\"><option value=\"\"></option>";
			foreach(ICCProfile profil in DataFactory.Instance.ICCProfiles)
			{
				sel += "<option value=\"" + profil.Filename + "\"";
				if(profil.Filename.Equals(selectedProfile))
				{
					sel += " selected";
				}
				sel += ">" + profil.DisplayName + "</option>";
			}
			sel += "</select>";
			return sel;
		}


		private void Page_Load(object sender, System.EventArgs e)
		{
			btnNew.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "NewButton");
			btnAdd.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "AddButton");
			btnUpdate.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "UpdateButton");
			btnDelete.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "DeleteButton");
			btnCancel.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "CancelButton");
			// The delete button asks for client-side confirmation before posting back.
			btnDelete.Attributes.Add("onclick", "return ConfirmDelete();");

			// The query string is handled only on the first request; postbacks rely on the id kept
			// in view state.
			if(!IsPostBack) 
			{
				pnlNewEdit.Visible = false;
				tblValidationError.Visible = false;

				string command = "";
				if(Request.QueryString[PARAMETER_ID] != null) 
				{
					// A non-numeric id makes Convert.ToInt32 throw.
					SelectedConversionFormatID = Convert.ToInt32(Request.QueryString[PARAMETER_ID]);
				}

				if (Request.QueryString["Command"] != null) 
				{
					command = Request.QueryString["Command"].ToString();
				}
                    
				FillConversionList(SelectedConversionFormatID);

				// Commands are compared upper-cased, so edit, Edit and EDIT behave alike; any
				// other command shows only the list.
				if (command.ToUpper() == "EDIT") 
				{
					pnlNewEdit.Visible = true;
					lblNewEditTitle.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "EditConversionFormatHeading");
					btnAdd.Visible = false;
					btnUpdate.Visible = true;
					btnDelete.Visible = true;

					FillForm(SelectedConversionFormatID);
				}
				else if (command.ToUpper() == "NEW") 
				{
					pnlNewEdit.Visible = true;
					lblNewEditTitle.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "NewConversionFormatHeading");

					// New resets the stored id to 0 so ValidateForm builds a format with id 0 on
					// Add.
					SelectedConversionFormatID = 0;

					btnAdd.Visible = true;
					btnUpdate.Visible = false;
					btnDelete.Visible = false;

					FillForm(SelectedConversionFormatID);
				}
				else 
				{
					pnlNewEdit.Visible = false;
				}
			}
		}

		private void btnNew_Click(object sender, System.EventArgs e)
		{
			// Redirecting turns the click into a fresh GET, which Page_Load handles as the new
			// command.
			Response.Redirect(Request.Path + "?command=new");
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// A null result means validation errors are already on the page, so no redirect
			// happens.
			ConversionFormat cf = ValidateForm();

			if(cf != null) 
			{
				DataFactory.Instance.SetConversionFormat(cf);
				Response.Redirect(Request.Path);
			}
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			ConversionFormat cf = ValidateForm();

			if(cf != null) 
			{
				DataFactory.Instance.SetConversionFormat(cf);
				// Unlike Add, an update also notifies DataFactory listeners with the File update
				// type and 0.
				DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, 0);
				Response.Redirect(Request.Path);
			}		
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			txtValidationError.Text = "";

			// Formats still in use are not deleted; the page stays and shows the translated error
			// instead.
			if(!DataFactory.Instance.IsConversionFormatUsed(SelectedConversionFormatID))
			{
				DataFactory.Instance.DeleteConversionFormat(SelectedConversionFormatID);			
				Response.Redirect(Request.Path);
			}
			else
			{
				txtValidationError.Text = TranslateClass.Translate(XML_LANGUAGE_BASE_PATH + "ErrorDeleting");
				tblValidationError.Visible = true;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect(Request.Path);
		}

		#region Web Form Designer generated code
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
			this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
