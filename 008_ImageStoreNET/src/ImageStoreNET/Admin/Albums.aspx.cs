/*
 * Serves the admin page that creates, edits or deletes an album, including its metadata fields,
 * conversion formats and optional file size limit. On a first request Page_Load picks new, delete
 * or edit mode from the command and the selected album, then fills the form through
 * LoadAlbumSelect, ShowMetaData and ShowConversionFormats, which write HTML inputs whose posted
 * values SaveAlbum and SaveConversionFormats read back by name. The parent album id travels from
 * ActualParentID into the hidden selectedRootAlbum field and returns as SelectedParentAlbumID;
 * ParentAlbumID is kept in ViewState across postbacks. After any save or delete,
 * ReloadMenuAndClearScreen emits script that reloads the tree frame and moves the parent frame on,
 * and a size-limit error is carried in Session to the next load.
 */
namespace ImageStoreNET.Admin
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web;
	
	using Se.AlteTec;
	
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes;
	
	using EPiServer;
	using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

	/// <summary>
	/// Prompts the user to edit an album according to several options.
	/// </summary>
	public class Albums : AdminBaseForm
	{
		protected System.Web.UI.WebControls.TextBox	txtAlbum;
		protected System.Web.UI.WebControls.TextBox	txtAlbumDesc;
		protected System.Web.UI.WebControls.Button		btnAdd;
		protected System.Web.UI.WebControls.Label		lblNewEditTitle;
		protected System.Web.UI.WebControls.Label		lblMetaData;
		protected System.Web.UI.WebControls.Button		btnUpdate;
		protected System.Web.UI.WebControls.Button		btnDelete;
		protected System.Web.UI.WebControls.PlaceHolder plhSizeRestriction;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate5;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate6;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate7;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate8;
		protected System.Web.UI.HtmlControls.HtmlTableRow tblValidationError;
		protected System.Web.UI.WebControls.Label txtValidationError;
		protected System.Web.UI.WebControls.Label txtError;
		protected System.Web.UI.WebControls.Label lb_conversionFormat;
		protected System.Web.UI.WebControls.Label la_path;
		protected System.Web.UI.WebControls.Panel pa_edit;
		protected System.Web.UI.WebControls.Panel pa_error;
		protected System.Web.UI.WebControls.Label la_script;
		/// <summary>
		/// Cached values for the lazy properties below; -1 and null mean not yet computed, so each
		/// getter works out its value once per request and reuses it.
		/// </summary>
		private int _parentAlbumId = -1;
		private Album _parentAlbum = null;
		private int _actualParentID = -1;
		private int _selectedParentAlbumID = -1;
		private string _command;
		
		private long _maxFileRestrictionSize = -1;
		private string _help2Url;
		private string _maxFileRestrictionSizeMessage;
		private string _sizeRestrictionBiggerThanParentError;
		/// <summary>
		/// Session key for an error raised during a save; Page_Load shows the message on the next
		/// first-time load of the page and then removes it, so it appears only once.
		/// </summary>
		private const string AlbumAdminErrorMessageSessionKey = "AlbumAdminErrorMessage";

		#region properties

		private int ParentAlbumID
		{
			get
			{
				// The query string wins over ViewState; a requested id at or below zero falls back
				// to the root album, so a new album with no usable parent goes under the root.
				if(_parentAlbumId < 0)
				{
					if(Request[PARAMETER_PARENTALBUMID] != null)
					{
						int id = StringUtil.ToInt32(Request[PARAMETER_PARENTALBUMID], 0);
						if(id <= 0)
							id = DataFactory.Instance.RootAlbum.Id;
						// Goes through the setter so the id is also written to ViewState and any
						// cached ParentAlbum is cleared, which lets later postbacks without the
						// query parameter still find the parent.
						ParentAlbumID = id;
					}
					else if(ViewState[PARAMETER_PARENTALBUMID] != null)
						_parentAlbumId = (int)ViewState[PARAMETER_PARENTALBUMID];
				}
				return _parentAlbumId;
			}
			set
			{
				// Update the parent album
				_parentAlbumId = value;

				// Make sure to fetch a new ParentAlbum when requested
				_parentAlbum = null;

				// Save the parent album
				ViewState[PARAMETER_PARENTALBUMID] = _parentAlbumId;
			}
		}
		
		private Album ParentAlbum
		{
			get
			{
				// When editing, the parent comes from the selected album; for a new album it is
				// looked up by ParentAlbumID. A null result is not cached, so the lookup runs
				// again on the next access.
				if(_parentAlbum == null)
				{
					if(SelectedAlbum == null && ParentAlbumID > 0)
					{
						_parentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(ParentAlbumID);
					}
					else if(SelectedAlbum != null)
						_parentAlbum = SelectedAlbum.ParentAlbum;
						
				}
				return _parentAlbum;
			}
		}
		
		private int ActualParentID
		{
			get
			{
				// Feeds the hidden selectedRootAlbum field written by LoadAlbumSelect, so the
				// parent chosen here is the one SaveAlbum later assigns.
				if(_actualParentID < 0)
				{
					if( SelectedAlbum != null )
						_actualParentID = SelectedAlbum.ParentAlbumId;
					else // New album
						_actualParentID = ParentAlbumID;
				}
				return _actualParentID;
			}
		}

		private int SelectedParentAlbumID
		{
			get
			{
				// Read from the hidden field that LoadAlbumSelect renders; only a non-negative
				// result is cached.
				if (_selectedParentAlbumID < 0)
				{
					_selectedParentAlbumID = StringUtil.ToInt32(Request["selectedRootAlbum"]);
				}
				return _selectedParentAlbumID;
			}
		}

		private string Command
		{
			get
			{
				// Taken from the request on first use; btnDelete_Click overwrites it with
				// COMMAND_DELETE so ReloadMenuAndClearScreen takes its delete branch.
				if (_command == null)
				{
					_command = Request[PARAMETER_COMMAND];
				}
				return _command;
			}
			set
			{
				_command=value;
			}
		}

		public string DeleteFolderConfirmMessage
		{
			get
			{
				return TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmDeleteMessage");
			}
		}

		#endregion

		#region view states
		/// <summary>
		/// Handles the Load event for the control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Form state is set up only on the first request; on postbacks the controls keep their
			// values from ViewState and only the button texts below are refreshed.
			if (!IsPostBack)
			{
				plhSizeRestriction.Visible = DataFactory.Instance.EnableAlbumSizeRestriction;
	
				tblValidationError.Visible = false;
				pa_edit.Visible=false;
				pa_error.Visible=false;

				// Check wether there is an error message
				if (Session[AlbumAdminErrorMessageSessionKey] != null)
				{
					pa_error.Visible = true;
					txtError.Text = Session[AlbumAdminErrorMessageSessionKey].ToString();
					Session.Remove(AlbumAdminErrorMessageSessionKey);
				}

				LoadAlbumSelect();

				// if new album then disable these two buttons
				if (Command == COMMAND_NEW)
				{
					pa_edit.Visible=true;
					lblNewEditTitle.Text = Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/NewAlbumHeading"));
					btnAdd.Visible = true;
					btnUpdate.Visible = false;
					btnDelete.Visible = false;
					AlbumId = 0;
					txtAlbum.Text = "";
					txtAlbumDesc.Text = "";
					ShowMetaData();
					ShowConversionFormats();
				}
				else if(Command == COMMAND_DELETE)
				{
					// A delete requested through the query string reuses the button handler; the
					// handler ignores its arguments, so passing null is enough.
					btnDelete_Click(null, null);
				}
				else if (SelectedAlbum != null)
				{
					pa_edit.Visible=true;
					lblNewEditTitle.Text = Server.HtmlEncode(TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/EditAlbumHeading"));
					btnAdd.Visible=false;
					btnUpdate.Visible=true;
					// The root album cannot be deleted, so its delete button is hidden;
					// btnDelete_Click repeats the check for the query-string path.
					btnDelete.Visible = (AlbumId != DataFactory.Instance.RootAlbum.Id);
					txtAlbum.Text = SelectedAlbum.Name;
					txtAlbumDesc.Text = SelectedAlbum.Description;
					ShowMetaData();
					ShowConversionFormats();
				}
			}

			// Button texts and the delete confirmation are set on every request, postbacks
			// included.
			btnAdd.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AddButton");
			btnUpdate.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/UpdateButton");
			btnDelete.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/DeleteButton");
			btnDelete.Attributes.Add("onclick", "return ConfirmDelete();");
		}

		#endregion

		#region event handlers
		private void btnNew_Click(object sender, System.EventArgs e)
		{
			Response.Redirect(Request.Path + "?command=new");
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			SaveAlbum();
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			SaveAlbum();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			pa_error.Visible = false;
			txtError.Text = "";

			// Deleting the root is refused with the same message as deleting a non-empty album.
			if (AlbumId == DataFactory.Instance.RootAlbum.Id)
			{
				txtError.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting");
				pa_error.Visible = true;
				return;
			}

			if (DataFactory.Instance.IsAlbumEmpty(AlbumId))
			{
				// The parent id is read before DeleteAlbum so it is resolved while the album still
				// exists; the tree is then reloaded on the parent, or with 0 when there is none.
				int parentId = 0;
				if (ParentAlbum != null)
					parentId = ParentAlbum.Id;
				DataFactory.Instance.DeleteAlbum(AlbumId);
				Command = COMMAND_DELETE;
				
				// Update Tree with new values
				ReloadMenuAndClearScreen(parentId);

				DataFactory.Instance.UpdateCache(CachUpdateTypes.Security, AlbumId);
			}
			else
			{
				txtError.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorDeleting");
				pa_error.Visible = true;
			}
		}

		#endregion

		#region internal methods

		/// <summary>
		/// AlbumId 0 means a new album; a non-zero id whose lookup fails also creates a new Album
		/// object carrying that id.
		/// </summary>
		private void SaveAlbum()
		{
			// Make sure we have an album name
			if (txtAlbum.Text.Length > 0)
			{
				// Alt text id
				int useAsAltText = StringUtil.ToInt32(Request["useAsAltText"], 0);

				// Get album id
				Album album = AlbumId == 0 ? null : DataFactory.Instance.RootAlbum.GetIndexedAlbum(AlbumId) ;
				
				// if album is null then a new album hsa been created and we
				// must create a new album accordingly
				if(album == null)
					album = new Album(txtAlbum.Text, AlbumId);
				
				// Always set parent id afterwards since this method may have been called after the album object has been updated
				album.ParentAlbumId = SelectedParentAlbumID;
				
				// Update album with new values from form
				album.Name = txtAlbum.Text;
				// An input that is disabled or absent is not posted, so the value falls back to
				// -1, which ShowMetaData renders as an empty field.
				album.NotifyDaysBeforeArchive = StringUtil.ToInt32(Request[PARAMETER_NOTIFYDAYSBEFOREARCHIVE], -1);
				album.Description = txtAlbumDesc.Text;
				// Get selected metadata ids
				MetaDataList metaDataList = new MetaDataList(Request.Form["SelectedMetaData"]);
				for(int i = 0 ; i < metaDataList.Count ; i++)
				{
					metaDataList[i].AlbumMustBeEntered = Request["requiredInAlbum_" + metaDataList[i].MetaDataId] != null;
					// Only the metadata whose id matches the posted useAsAltText radio value gets
					// the flag; with no radio posted the value is 0 and no entry is marked.
					metaDataList[i].UseAsAltText = (metaDataList[i].MetaDataId == useAsAltText);
				}
				album.MetaData = metaDataList;

				if (DataFactory.Instance.EnableAlbumSizeRestriction)
				{
					album.FileSizeRestriction = StringUtil.ToLong(Request["sizeRestriction"], 0);

					// A limit above the smallest limit among the ancestors is reset to 0 and the
					// error is stored in Session; for example an ancestor limit of 200 and an
					// entered 500 saves 0 and shows the message on the next load.
					if (MaxFileRestrictionSize > 0 &&
						album.FileSizeRestriction > MaxFileRestrictionSize)
					{
						album.FileSizeRestriction = 0;
						Session[AlbumAdminErrorMessageSessionKey] = SizeRestrictionBiggerThanParentError;
					}
				}

				// Save settings
				DataFactory.Instance.UpdateAlbum(album);

				// Do this one time for the root folder, when a private folder is added to root.
				if (AlbumId == 0 && album.ParentAlbumId == DataFactory.Instance.RootAlbum.Id)
				{
					// A new album placed directly under the root gets one rights entry for the
					// current user, set only at creation because AlbumId is 0 only then.
					AlbumRightsList rights = new AlbumRightsList();
					AlbumRights r = new AlbumRights(16 + 8 + 4 + 2 + 1, 0, true) { Username = CurrentUser.Name };
					rights.Add(r);
					DataFactory.Instance.SetAlbumRights(album.Id, rights, false, false);
				}
				
				// Runs after UpdateAlbum and uses album.Id as it stands after that call.
				SaveConversionFormats(album.Id);

				// if album was a new folder then
				// fix new metadata settings
				DataFactory.Instance.FixMetaDataForImagesInAlbum(AlbumId);

				// reread rootAlbum
				DataFactory.Instance.RootAlbum = null;
				
				// Update Tree with new values
				if (AlbumId == 0 && album != null && album.Id > 0)
				{
					ReloadMenuAndClearScreen(album.Id);
				}
				else if (album != null && album.Id > 0)
				{
					ReloadMenuAndClearScreen(album.Id);
				}
				else 
				{
					ReloadMenuAndClearScreen(album.ParentAlbumId);
				}

				DataFactory.Instance.UpdateCache(CachUpdateTypes.Security, AlbumId);
			}
			else
			{
				// On an empty name nothing is saved; the path is rebuilt because the literal
				// control in la_path is added in code and is not restored on a postback.
				tblValidationError.Visible = true;
				txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ErrorValidatingAlbumName");
				LoadAlbumSelect();
			}
		}

		private void ShowMetaData()
		{
			MetaDataList metaDataList = new MetaDataList();
			// A new album shows the metadata options of its parent, an existing album its own.
			if(AlbumId == 0)
				DataFactory.Instance.GetMetaDataWithAlbumOptions(ParentAlbumID, metaDataList);
			else
				// first collect information from db in MetaDataList in order to properly give names to items
				DataFactory.Instance.GetMetaDataWithAlbumOptions(AlbumId, metaDataList);

			int ArchiveAfterID = 0;
				
			// Sort latest MetaData in order to list everything alphabetically
			// according to the translated names
			metaDataList.SortByTranslatedName();
			// The radio preselection prefers the metadata marked as alt text for this album; if
			// none is marked, the first metadata flagged as system alt text is used instead.
			foreach(MetaData metaData in metaDataList)
			{
				if(metaData.UseAsAltText)
				{
					ArchiveAfterID = metaData.MetaDataId;
					break;
				}
			}
			if(ArchiveAfterID == 0)
			{
				foreach(MetaData metaData in DataFactory.Instance.MetaData)
				{
					if(metaData.UseAsSystemAltText)
					{
						ArchiveAfterID = metaData.MetaDataId;
						break;
					}
				}
			}
			
			lblMetaData.Text = "<tr class=\"IV-CollumnsHeading\"><td>&nbsp;</td><td><b>" + Server.HtmlEncode(Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataNameHeading")) + "</td><td><b>" + Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataDescriptionHeading") + 
				"</td><td><b>" + Translate("/ImageStoreEPi/AlbumsAdmin/MetaDataRequiredInAlbumHeading") + 
				"</td><td><b>" + Translate("/ImageStoreEPi/AlbumsAdmin/UseAsAltTextHeading") + 
				"</td></tr>";
			bool odd = false;
	
			Album album = AlbumId == 0 ? ParentAlbum : SelectedAlbum;

			foreach(MetaData metaData in metaDataList)
			{
				odd = !odd;
				lblMetaData.Text += "<tr class=\"IV-ListingRow\">";
				bool mustBeEntered = metaData.MustBeEntered;
				// A field counts as used when it is mandatory or already in the album's own
				// metadata list; unused rows get their other inputs disabled.
				bool isUsed = metaData.MustBeEntered || ((album != null) && (album.MetaData.GetMetaDataByMetaDataId(metaData.MetaDataId) != null));
				
				lblMetaData.Text += "<td>";
				if (mustBeEntered)
				{
					// For mandatory fields a visible disabled checkbox is shown and a hidden
					// checked one carries the value, because a disabled input is not posted but a
					// hidden one is, so SaveAlbum always receives mandatory ids.
					lblMetaData.Text += "<input type=\"Checkbox\" name=\"dummy\" " + (isUsed ? " checked" : "") + " disabled>";
					lblMetaData.Text += "<input type=\"Checkbox\" name=\"SelectedMetaData\" value=\"" + metaData.MetaDataId + "\"" + (isUsed ? " checked" : "") + " style='display:none;'>";
				}
				else
				{
					lblMetaData.Text += "<input type=\"Checkbox\" name=\"SelectedMetaData\" value=\"" + metaData.MetaDataId + "\"" + (isUsed ? " checked" : "") + (mustBeEntered ? " disabled" : "") + " onclick=\"toggleSelectableOptions(this)\">";
				}
				lblMetaData.Text += "</td>";

				lblMetaData.Text += "<td>" + Server.HtmlEncode(metaData.Name) + "&nbsp;</td>";
					
				lblMetaData.Text += "<td><table><tr><td>" + Server.HtmlEncode(metaData.Description) + "</td>";
				// Only metadata of the ArchivedAfter type gets the days-before-archive input; it
				// is left empty when there is no album or the stored value is negative.
				if( metaData.MetaDataType.MetaDataTypeEnum == MetaDataTypes.ArchivedAfter)
				{
					lblMetaData.Text +=	"<td><input type='text' name='NotifyDaysBeforeArchive' size=3 value='" + ((album == null || album.NotifyDaysBeforeArchive < 0) ? "" : "" + album.NotifyDaysBeforeArchive) + "' " + (isUsed ? "" : " disabled") + " onblur=\"validateNumberInput(this)\"></td>" +					
										"<td>" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/NotifyDaysBeforeArchiveMessage") + "</td>";
				}
				lblMetaData.Text += "</tr></table></td>";
				
				// The required checkbox starts from the field's AlbumMustBeEntered flag and is
				// disabled when the field is mandatory everywhere or not used here.
				lblMetaData.Text += "<td><input type=\"checkbox\" name=\"requiredInAlbum_" + metaData.MetaDataId + "\" value=\"" + metaData.MetaDataId + "\"" + (metaData.AlbumMustBeEntered ? " checked" : "") + (metaData.MustBeEntered ? " disabled" : "") + (isUsed ? "" : " disabled") + "></td>";

				lblMetaData.Text += "<td><input type=\"radio\" name=\"useAsAltText\" value=\"" + metaData.MetaDataId + "\"" + (ArchiveAfterID == metaData.MetaDataId ? " checked" : "") + (isUsed ? "" : " disabled") + (metaData.UseAsSystemAltText ? " id=\"preCheckedAltText\"" : "") + "></td>";
				lblMetaData.Text += "</tr>";
				lblMetaData.Text += "<tr class=\"IV-ListingSpaceRow\"><td colspan=4 class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>";
			}
		}

		private void ShowConversionFormats()
		{
			// Works on a clone of the user formats so setting Selected for this album does not
			// change the shared list.
			ConversionFormatList conversionFormatList = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
				
			// List everything with the selected album options
			if(AlbumId > 0)
				DataFactory.Instance.PopulateConversionFormatsWithAlbumSelection(conversionFormatList, AlbumId);
			else
				DataFactory.Instance.PopulateConversionFormatsWithAlbumSelection(conversionFormatList, ParentAlbumID);
			
			lb_conversionFormat.Text = "";
			
			// Sort latest MetaData in order to list everything alphabetically
			// according to the translated names
			conversionFormatList.SortByTranslatedName();
			
			bool odd = false;
			for (int confNum = 0; confNum < conversionFormatList.Count; confNum++)
			{
				odd = !odd;
				lb_conversionFormat.Text += "<tr class=\"IV-ListingRow\">";
				lb_conversionFormat.Text += "<td>";
				lb_conversionFormat.Text += "<input type=\"Checkbox\" name=\"SelectedConversionFormat\" value=\"" + conversionFormatList[confNum].ConversionFormatId + "\"" + (conversionFormatList[confNum].Selected ? " checked" : "") + ">";
				lb_conversionFormat.Text += "</td><td>" + Server.HtmlEncode(conversionFormatList[confNum].Name) + "</td>";
				lb_conversionFormat.Text += "<td>" + Server.HtmlEncode(FormatConversionFormatDescription(conversionFormatList[confNum])) + "</td>";
				lb_conversionFormat.Text += "</tr>";
				lb_conversionFormat.Text += "<tr class=\"IV-ListingSpaceRow\"><td colspan=3 class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>";
			}
		}

		public string FormatConversionFormatDescription(ConversionFormat cf)
		{
			string desc = "";
			// Parts are joined with commas; for example Width 800, Height 0, DPI 72 and
			// KeepAspectRatio gives the width label and 800, the DPI label and 72, the type
			// description, then the aspect label, with the zero height left out.
			if(cf.Width > 0)
				desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/WidthCol") + " " + cf.Width + ", ";
			if(cf.Height > 0)
				desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/HeightCol") + " " + cf.Height + ", ";
			if(cf.DPI > 0)
				desc += TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/DPICol") + " " + cf.DPI + ", ";
			// Add Conversion Format Type Description
			desc += ConversionFormatTypeFactory.GetDescription(cf.ConversionFormatType);
			if(cf.KeepAspectRatio)
				desc += ", " + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioCol");

			if( cf.CompressionQuality > 0 )
				desc += ", " + TranslateClass.Translate("/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityDescription").Replace("$VALUE$", "" + cf.CompressionQuality) ;
			return desc;
		}

		private void SaveConversionFormats(int albumId)
		{
			// Starts from a fresh clone, so any format whose id is not posted stays unselected and
			// the whole list is saved, clearing earlier choices.
			ConversionFormatList conversionFormatList = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
			
			if (Request.Form["SelectedConversionFormat"] != null)
			{
				string conversionFormatIdsCommaSep = Request.Form["SelectedConversionFormat"].ToString();
				if (conversionFormatIdsCommaSep.Length > 0)
				{
					string[] conversionFormatIds = conversionFormatIdsCommaSep.Split(',');
					for(int confIdNum = 0 ; confIdNum < conversionFormatIds.Length; confIdNum++)
					{
						try
						{
							// An id that does not parse throws and is skipped by the empty catch;
							// an id not found in the list is ignored.
							int confId= int.Parse(conversionFormatIds[confIdNum]);
							ConversionFormat conversionFormat = conversionFormatList.GetConversionFormatByConversionFormatId(confId);
							if(conversionFormat != null)
								conversionFormat.Selected = true;
						}
						catch(Exception)
						{
						}
					}
				}
			}
			
			// Save album conversion format
			DataFactory.Instance.SetAlbumConversionFormats(albumId, conversionFormatList);
		}

		private void LoadAlbumSelect()
		{
			// The hidden field carries the parent id to the next post, where SelectedParentAlbumID
			// reads it; the visible path falls back to "/" when the parent cannot be found.
			string showPath = "<input type=\"hidden\" name=\"selectedRootAlbum\" value=\"" + ActualParentID + "\">";

			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(ActualParentID);
			if (album != null)
				showPath += Server.HtmlEncode(album.AlbumTranslatedPath);
			else
				showPath += "/";

			// Cleared first so calling this again on the same request does not add a second path.
			la_path.Controls.Clear();
			la_path.Controls.Add(new LiteralControl(showPath));
			la_path.Visible = true;
		}

		private void ReloadMenuAndClearScreen(int albumId)
		{
			pa_edit.Visible=false;
			la_script.Text = "<script language=\"JavaScript\">";
			// The tree frame is always reloaded on the given album id so it shows the new state.
			la_script.Text += "window.parent.parent.IS_AlbumAdminMenu.location=\"AlbumTreeForm.aspx?AlbumAdminMode=Albums&AlbumId=" + albumId + "\";\r\n";

			// After a delete the parent frame goes to Filler.aspx; otherwise a positive id reopens
			// AlbumAdmin.aspx on that album, and an id of 0 or less just reloads the current page.
			if (Command == null || !Command.Equals(COMMAND_DELETE))
			{
				if (albumId > 0)
				{
					string parameters = AlbumAdmin.GetQueryStringNoAlbumNoCommand(Request);
					la_script.Text += "parent.location = \"AlbumAdmin.aspx?" + parameters +  "albumId=" + albumId + "\";";
				}
				else
					la_script.Text += "location = location;";
			}
			else if (Command != null && Command.Equals(COMMAND_DELETE))
			{
				la_script.Text += "parent.location = \"Filler.aspx\"";
			}
			la_script.Text += "</script>";
		}
		
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the <see cref="System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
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
			btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			Load += new System.EventHandler(this.Page_Load);

		}

		#endregion
		protected string Help2Url
		{
			get
			{
				if (_help2Url == null) 
				{
					// Built once from HelpBaseUrl and cached for later calls.
					_help2Url = HelpBaseUrl + "FunctionHelp/AdminAlbum.htm";
				}
				return _help2Url;
			}
		}

		protected string InvalidNumberOfNotificationDaysMessage
		{
			get 
			{
				return ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/InvalidNumberOfNotificationDays", "Invalid number");
			}	
		}
		
		/// <summary>
		/// Returns 0 for a new album, which has no stored limit yet.
		/// </summary>
		protected long SelectedFileSizeRestriction
		{
			get 
			{
				if (SelectedAlbum != null)
					return SelectedAlbum.FileSizeRestriction;
				else
					return 0;
			}
		}
		
		protected long MaxFileRestrictionSize
		{
			get 
			{
				// Walks up through every ancestor and keeps the smallest positive limit; for
				// example a parent limit of 500 and a grandparent limit of 200 gives 200. With no
				// limit anywhere the value stays -1, so the walk is repeated on each access.
				if (_maxFileRestrictionSize == -1)
				{
					long maxSize = Int64.MaxValue;
					bool hasRestriction = false;
					Album parentFolder = ParentAlbum;
					// Loop through all parent folders and check if they have a restriction
					while (parentFolder != null)
					{
						if (parentFolder.FileSizeRestriction > 0 && parentFolder.FileSizeRestriction < maxSize)
						{
							maxSize = parentFolder.FileSizeRestriction;
							hasRestriction = true;
						}
						// The walk stops at an album whose ParentAlbumId is not positive.
						if (parentFolder.ParentAlbumId > 0)
							parentFolder = parentFolder.ParentAlbum;
						else
							parentFolder = null;
					}

					if(hasRestriction)
						_maxFileRestrictionSize = maxSize;
				}
				return _maxFileRestrictionSize;
			}
		}

		protected string MaxFileRestrictionSizeMessage
		{
			get 
			{
				if (_maxFileRestrictionSizeMessage == null)
				{
					// Empty when no ancestor sets a limit; otherwise for example "(Max 200)".
					_maxFileRestrictionSizeMessage = "";
					if (MaxFileRestrictionSize > 0)
					{
						_maxFileRestrictionSizeMessage += "(Max " + MaxFileRestrictionSize + ")";
					}
				}
				return _maxFileRestrictionSizeMessage;
			}
		}

		protected string SizeRestrictionBiggerThanParentError
		{
			get 
			{
				if (_sizeRestrictionBiggerThanParentError == null)
				{
					_sizeRestrictionBiggerThanParentError =
						TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/SizeRestrictionBiggerThanParentError",
						"File size restriction bigger than that of a parent album");
				}
				return _sizeRestrictionBiggerThanParentError;
			}
		}
	}
}
