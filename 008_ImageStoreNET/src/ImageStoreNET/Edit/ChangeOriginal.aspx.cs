/*
 * Code-behind for the page that replaces the stored file behind an existing data object. Page_Load
 * reacts to a form field named "action": an upload, either a posted file or a file taken over from
 * another data object, goes to a temporary file and is shown as a preview beside the current
 * original, and "Apply" commits it. The preview request fills _newFile, _newOriginalFilename,
 * _newURL and _newInfo, which the markup reads through their properties. The Apply request reads
 * the file name back from the form. Most other properties load or translate a value on first read
 * and cache it in a field for the rest of the request.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Controls;
using ImageStoreNET.MasterPages;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.WS.Ajax;
using Se.AlteTec;


namespace ImageStoreNET.Edit
{
	public class ChangeOriginal : EditBaseForm
	{
		protected PlaceHolder plhChangeOriginal;
		protected PlaceHolder plhErrorInvalidChangeFormat;
		protected PlaceHolder plhHistory;
		protected PlaceHolder lblHistory;
		protected LinkButton btnHistory;
		protected HtmlAnchor applyButton;

		private DataObject _image;

		/// <summary>
		/// Preview thumbnails for both the current and the new file are requested at this width and
		/// height.
		/// </summary>
		private int _imageDimension = 130;
		protected int ImageDimension {
			get {
				return _imageDimension;
			}
		}

		private int _imageID = -1;
		protected int ImageID {
			get {
				// The query value is parsed on first read, with 0 passed as the fallback; any
				// result of 0 or more is cached, because only a negative field value triggers a
				// new parse.
				if (_imageID < 0) {
					_imageID = Se.AlteTec.StringUtil.ToInt32(Request[PARAMETER_IMAGEID], 0);
				}
				return _imageID;
			}
		}

		protected DataObject Image {
			get {
				// With no positive id the data object is never loaded, and the property stays
				// null.
				if (_image == null && ImageID > 0) {
					DataFactory.Instance.GetDataObject(ImageID, out _image);
				}
				return _image;
			}
		}

		private string _originalURL;
		protected string OriginalURL {
			get {
				if (_originalURL == null) {
					UrlBuilder urlBuilder = UrlBuilder.Create();
					urlBuilder.Id = ImageID;
					urlBuilder.Width = ImageDimension;
					urlBuilder.Height = ImageDimension;
					if (Image.IsImage) {
						urlBuilder.ConversionFormatType = ConversionFormatTypes.WebSafe;
					} else {
						// Non-image objects have no web-safe conversion, so their small thumbnail
						// scope is requested instead.
						urlBuilder.AddImageScope(ImageScopes.SmallThumbnail);
					}
					// Appending the current ticks gives each page build a distinct URL, so the
					// browser fetches the image again after the original has changed.
					_originalURL = urlBuilder + "?timeStamp="+DateTime.Now.Ticks;
				}
				return _originalURL;
			}
		}

		private string _oldInfo;
		protected string OldInfo {
			get {
				// Builds an HTML fragment with the pixel size and formatted file size of the
				// current original, or a fixed English notice when no format information exists.
				if (_oldInfo == null) {
					StringBuilder builder = new StringBuilder();
					if (Image.FormatInfo != null)
					{
						builder.Append("<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/ImageSize") + ": </b>");
						builder.Append(Image.FormatInfo.Width + " x " + Image.FormatInfo.Height + "px<br />");

						builder.Append("<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/FileSize") + ": </b>");
						builder.Append(Image.FormatInfo.FormatedFileSize);
					}
					else
					{
						builder.Append("No format-information available");
					}
					_oldInfo = builder.ToString();
				}
				return _oldInfo;
			}
		}

		private string _newURL;
		protected string NewURL {
			get {
				return _newURL;
			}
		}

		private string _newInfo;
		protected string NewInfo {
			get {
				return _newInfo;
			}
		}

		private string _newFile;
		protected string NewFile {
			get {
				// Read from the posted form only on postback and only when no upload in Page_Load
				// has already set the field directly.
				if (_newFile == null && IsPostBack) {
					string requestedFile = Request["NewFile"];
					// A value that fails the check leaves the property null, so the file name
					// handed to ChangeOriginal can never carry a directory part.
					if (IsPlainFileName(requestedFile)) {
						_newFile = requestedFile;
					}
				}
				return _newFile;
			}
		}

		/// <summary>
		/// Rejects null, empty, "." and "..", and any name containing a character from
		/// Path.GetInvalidFileNameChars, which on Windows includes both path separators.
		/// </summary>
		private static bool IsPlainFileName(string name)
		{
			return !String.IsNullOrEmpty(name)
				&& name != "." && name != ".."
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		private string _newOriginalFilename;
		protected string NewOriginalFilename {
			get {
				if (_newOriginalFilename == null && IsPostBack) {
					_newOriginalFilename = Request["NewOriginalFilename"];
				}
				return _newOriginalFilename;
			}
		}

		private string _messageFormatError;
		protected string MessageFormatError {
			get {
				if (_messageFormatError == null) {
					_messageFormatError = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/MessageFormatError");
				}
				return _messageFormatError;
			}
		}

		private string _alertMessageFormatError;
		protected string AlertMessageFormatError {
			get {
				if (_alertMessageFormatError == null) {
					_alertMessageFormatError = MessageFormatError;
					if (_alertMessageFormatError != null) {
						// The literal backslash-n pair becomes a line break inside a JavaScript
						// string; for example "A<br>B" turns into the alert text "A" and "B" on
						// two lines.
						_alertMessageFormatError = _alertMessageFormatError.Replace("<br>", "\\n").Replace("<BR>", "\\n");
					}
				}
				return _alertMessageFormatError;
			}
		}

		string _clientCallerID;
		protected string ClientCallerID {
			get {
				if (_clientCallerID == null) {
					_clientCallerID = Request.QueryString["ClientCallerID"];
				}
				return _clientCallerID;
			}
		}

		private int _historyTableStyleWidth = 510;
		protected int HistoryTableStyleWidth {
			get {
				return _historyTableStyleWidth;
			}
		}

		string _messageSoapNotInstalled;
		protected string MessageSoapNotInstalled {
			get {
				if (_messageSoapNotInstalled == null) {
					_messageSoapNotInstalled = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
				}
				return _messageSoapNotInstalled;
			}
		}

		string _connectionFailedMessage;
		protected string ConnectionFailedMessage {
			get {
				if (_connectionFailedMessage == null) {
					_connectionFailedMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/WebServiceConnectionFailedMessage");
				}
				return _connectionFailedMessage;
			}
		}

		string _clientDeployURL;
		protected string ClientDeployURL {
			get {
				if (_clientDeployURL == null) {
					_clientDeployURL = DataFactory.Instance.ClientDeployURL;
				}
				return _clientDeployURL;
			}
		}

		bool? _showActiveXOption;
		protected bool ShowActiveXOption {
			get {
				if (_showActiveXOption == null) {
					// Offered only when the configuration enables the old ActiveX component and
					// the user agent string contains "MSIE"; the result is cached for the request.
					_showActiveXOption = (DataFactory.Instance.UseOldActiveXUploadComponent && Request.UserAgent != null && Request.UserAgent.Contains("MSIE"));
				}
				return _showActiveXOption.Value;
			}
		}

		bool? _showSilverlightOption;
		protected bool ShowSilverlightOption {
			get {
				if (_showSilverlightOption == null) {
					_showSilverlightOption = (DataFactory.Instance.UseSilverlightUploadControlV2 && Request.UserAgent != null && Request.UserAgent.Contains("MSIE"));
				}
				return _showSilverlightOption.Value;
			}
		}
        string _baseURL;
		protected string BaseURL {
			get {
				if (_baseURL == null) {
					// The digit 2 is appended to the application-mode parameter name, so with mode
					// 1 that pair reads as the parameter name plus "2=1"; the ticks value makes
					// the URL unique.
					_baseURL = String.Format("ChangeOriginal.aspx?timeStamp={0}&{1}={2}&ClientCallerID={3}&{4}2={5}",
									  DateTime.Now.Ticks, PARAMETER_IMAGEID, ImageID, ClientCallerID, PARAMETER_APPLICATIONMODE, (int)ApplicationMode2);
				}

				return _baseURL;
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			IVEditMaster master = Page.Master as IVEditMaster;
			if (master != null) {
				master.OnLoadClientScriptCalls.Add("initStuff();");
				master.ClientScriptIncludes.Add("~/ImageStoreNET/Scripts/ActiveXHandler.js");
			}

			// A multipart encoding is required for the browser to send file contents, without
			// which Request.Files would stay empty.
			Form.Enctype = "multipart/form-data";

			if (Image.History.Count > 0) {
				DataObjectHistoryListControl listControl = new DataObjectHistoryListControl(Image, true);
				listControl.TableStyleWidth = HistoryTableStyleWidth + "px";
				lblHistory.Controls.Add(listControl);
				btnHistory.Visible = true;
			} else {
				btnHistory.Visible = false;
			}

			if (IsPostBack) {
				var action = Request.Form["action"];
				if (action != null) {
					// The plain upload is recognised by comparing the button's translated caption,
					// so it only matches when the posted caption comes from the same language.
					if (action.Equals(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/ButtonUploadFile")) || action.Equals("ActiveXUpload")) {
						System.IO.FileInfo fileInfo = null;
						if (action.Equals("ActiveXUpload")) {
							string dataObjectIds = Request.Form["activeXIds"];
							if (dataObjectIds != null) {
								// Only the first id that parses to a positive number and resolves
								// to a data object is used; for " ,7, 9" the empty entry is
								// skipped, and 9 is ignored once 7 is found.
								string[] dataObjectId = dataObjectIds.Split(',');
								if (dataObjectId != null) {
									for (int i = 0; i < dataObjectId.Length; i++) {
										string s = dataObjectId[i];
										if (s != null) {
											s = s.Trim();
											if (s.Length > 0) {
												int doId = StringUtil.ToInt(s);
												if (doId > 0) {
													DataObject idoFile = AjaxImageService.GetDataObject(doId);
													if (idoFile != null) {
														// The file is copied to the user's temporary area
														// before its data object is deleted, so the copy
														// survives the deletion.
														FileInfo fromFile = new System.IO.FileInfo(DataFactory.Instance.ImageFolder.FullName + "\\" + idoFile.Filename);
														fileInfo = DataFactory.Instance.CopyToTemp(fromFile, CurrentUser.Name, ImageScopes.Default);
														_newOriginalFilename = idoFile.OriginalFilename;
														_newFile = fileInfo.Name;
														// Delete ido file after copy
														DataFactory.Instance.DeleteDataObject(doId);
														break;
													}
												}
											}
										}
									}
								}
							}
						} else {
							HttpPostedFile ifile = Request.Files["theUploadFile"];
							if (ifile == null || ifile.FileName == null || ifile.FileName.Length == 0) {
								// No file chosen means no preview and no further processing for
								// this request.
								return;
							}

							System.IO.FileInfo fileUpload = new System.IO.FileInfo(ifile.FileName);
							// FileInfo.Name keeps only the last path segment, which strips any
							// client directory that the browser sent along with the file name.
							_newOriginalFilename = fileUpload.Name;
							fileInfo = DataFactory.Instance.GetUploadFile(CurrentUser.Name, null, ifile.FileName);
							_newFile = fileInfo.Name;
							ifile.SaveAs(fileInfo.FullName);
							// Refresh makes the FileInfo reflect the file just written, before the
							// event handlers inspect it.
							fileInfo.Refresh();
							ImageStoreNET.CMS.Data.IVDataEventArgs ev = new ImageStoreNET.CMS.Data.IVDataEventArgs(fileInfo, ImageStoreNET.CMS.Data.IVDataEventArgs.IVEventTypes.ChangeOriginal);
							DataFactory.Instance.IIVEventFactory.UploadFile(ev);
							// A subscriber to the upload event can cancel, which shows its reason
							// in place of the generic format error, or it can substitute a
							// different file.
							if (ev.Cancel) {
								plhErrorInvalidChangeFormat.Visible = true;
								_messageFormatError = ev.CancelReason;
								_alertMessageFormatError = ev.CancelReason;
								fileInfo = null;
							} else if (fileInfo != ev.File) {
								fileInfo = ev.File;
							}
						}
						if (fileInfo == null) {
							return;
						}
						UrlBuilder urlBuilder = new LegacyUrlBuilder();
						urlBuilder.Filename = fileInfo.Name;
						urlBuilder.Width = ImageDimension;
						urlBuilder.Height = ImageDimension;
						if (Image.IsImage) {
							urlBuilder.ConversionFormatType = ConversionFormatTypes.WebSafe;
						} else {
							urlBuilder.AddImageScope(ImageScopes.SmallThumbnail);
						}
						urlBuilder.StorageType = ImageStorageTypes.Temporary;
						this._newURL = urlBuilder + "?timestamp=" + DateTime.Now.Ticks;

						DataObjectFormatInformation info = ImageUtil.GetImageInformation(fileInfo);
						String imgFileType = DataFactory.Instance.GetImageFormat(fileInfo.FullName);
						// Replacement must keep the kind: a drawable file of a convertible type
						// may replace only an image, and any other file may replace only a
						// non-image. A mismatch shows the format error and clears the preview URL.
						if (info != null && info.Drawable && (DataFactory.Instance.NoneConvertableFileTypes.GetIndex(imgFileType.ToLower()) == -1)) {
							if (Image.IsImage) {
								plhErrorInvalidChangeFormat.Visible = false;
							} else {
								plhErrorInvalidChangeFormat.Visible = true;
								_newURL = null;
							}
						} else if (Image.IsImage) {
							plhErrorInvalidChangeFormat.Visible = true;
							_newURL = null;
						} else {
							plhErrorInvalidChangeFormat.Visible = false;
						}


						// The size summary for the new file is built whenever image information
						// exists, even when the format error is shown.
						if (info != null) {
							StringBuilder builder = new StringBuilder();
							builder.Append("<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/ImageSize") + ": </b>");
							builder.Append(info.Width + " x " + info.Height + "px<br />");
							builder.Append("<b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/HistoryList/FileSize") + ": </b>");
							builder.Append(info.FormatedFileSize);
							this._newInfo = builder.ToString();
						}
					} else if (action.Equals("Apply")) {
						try {
							// On success, cache listeners are told the file changed, and the
							// redirect reloads the page without the postback; the true argument
							// ends the response there. A false result simply re-renders the page.
							if (DataFactory.Instance.ChangeOriginal(Image, NewFile, NewOriginalFilename, CurrentUser)) {
								DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, Image.Id);
								Response.Redirect("ChangeOriginal.aspx?imageId=" + this.ImageID + "&ClientCallerID=" + Request.QueryString["ClientCallerID"] + "&ApplicationMode2=" + (int)ApplicationMode2, true);
							}
						}
						catch(OperationCanceledException ex) {
							// A cancellation from ChangeOriginal is shown through the same error
							// placeholder and alert text that the upload checks use.
							plhErrorInvalidChangeFormat.Visible = true;
							_messageFormatError = ex.Message;
							_alertMessageFormatError = ex.Message;
						}
					}
				}
			} else {
				// The first GET always opens on the change view, with the button offering the
				// switch to history.
				plhHistory.Visible = false;
				btnHistory.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/SwitchToHistoryView") + "</span>";
			}
		}

		protected void btnHistory_Click(object sender, EventArgs e)
		{
			// Switches between the two views based on whether lblHistory is visible, hiding the
			// apply button while history is shown.
			if (!lblHistory.Visible)
			{
				plhChangeOriginal.Visible = false;
				plhHistory.Visible = true;
				applyButton.Visible = false;
				btnHistory.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/SwitchToChangeView") + "</span>";
			}
			else
			{
				plhChangeOriginal.Visible = true;
				plhHistory.Visible = false;
				applyButton.Visible = true;
				btnHistory.Text = "<span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ChangeOriginal/SwitchToHistoryView") + "</span>";
			}
		}
	}
}
