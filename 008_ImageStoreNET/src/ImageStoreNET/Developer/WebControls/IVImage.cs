/*
 * Renders one image tag for a stored file, picking the file from FileId, else FileData, else the
 * nearest ancestor that implements IFileSource. Size, compression and format are kept in view
 * state and turned into the image URL by UrlBuilder when the child Image is built. DataBind
 * rebuilds that child, and the control writes no tag of its own.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Developer.WebControls {
	public class IVImage : WebControl, INamingContainer{
		private IVFileData _ivFileData = null;
		private IVFileData _currentFile = null;
		//keep track of the properties (Why do we have to use this ugly solution to keep track?)
		private static readonly string IMAGE_ID = "_ivimageid";
		private static readonly string IMAGE_WIDTH = "_ivimagewidth";
		private static readonly string IMAGE_HEIGHT = "_ivimageheight";
		private static readonly string IMAGE_COMPRESSION = "_ivcompression";
		private static readonly string IMAGE_FORMAT = "_ivimageformat";

		#region ViewStateProperties
		[Bindable(true)]
		public int FileId {
			get { return (int)ViewState[IMAGE_ID]; }
			set { ViewState[IMAGE_ID]=value; }
		}
		public IVFileData FileData {
			get { return _ivFileData; }
			set { _ivFileData = value; }
		}
		[Bindable(true)]
		public int ImageWidth {
			get {  return (int)ViewState[IMAGE_WIDTH]; }
			set { ViewState[IMAGE_WIDTH]=value; }
		}
		[Bindable(true)]
		public int ImageHeight {
			get { return (int)ViewState[IMAGE_HEIGHT]; }
			set { ViewState[IMAGE_HEIGHT]=value; }
		}
		[Bindable(true)]
		public int CompressionQuality {
			get { return (int)ViewState[IMAGE_COMPRESSION]; }
			set { ViewState[IMAGE_COMPRESSION]=value; }
		}
		[Bindable(true)]
		public string ImageFormat {
			get { return ViewState[IMAGE_FORMAT] as string; }
			set { ViewState[IMAGE_FORMAT]=value; }
		}
		/// <summary>
		/// Resolved once and then cached: a FileId other than -1 wins over FileData, which wins
		/// over an ancestor file source. Later changes to these inputs are not picked up.
		/// </summary>
		private IVFileData CurrentFile {
			get {
				if(_currentFile == null){
					if(FileId != -1){
						_currentFile = new IVFileData(FileId);
					}else if(FileData != null){
						_currentFile = FileData;
					}else{
						IFileSource fileSource = LoadFileSource();
						_currentFile = fileSource.CurrentFile;
					}
				}
				return _currentFile;
			}
		}
		#endregion
		/// <summary>
		/// Seeds view state because the int getters unbox directly, so a missing key would fail on
		/// the first read. -1 marks "no FileId", and ImageFormat stays null.
		/// </summary>
		public IVImage() {
			FileId = -1;
			ImageWidth = 0;
			ImageHeight = 0;
			CompressionQuality = 0;
		}
		/// <summary>
		/// Rebuilds the child Image from scratch and then sets ChildControlsCreated, so
		/// EnsureChildControls does not build it a second time. The child is bound last.
		/// </summary>
		public override void DataBind(){
			base.OnDataBinding(EventArgs.Empty);
			Controls.Clear();

			ClearChildViewState();

			// Force the call to CreateChildControls
			ChildControlsCreated = false;
			this.CreateChildControls();
			ChildControlsCreated = true;
			this.TrackViewState();

			for(int i = 0; i < Controls.Count; i++)
				Controls[i].DataBind();
		}
		protected override void CreateChildControls() {
			Image tmp = new Image();
			tmp.ImageUrl = CreateUrl();
			// Copies this control's attributes, so an alt given in markup reaches the image and
			// skips the AltText fallback below.
			tmp.CopyBaseAttributes(this);
			if ( ControlStyleCreated ){
				tmp.ApplyStyle(base.ControlStyle);
			}
			
			//use the extended name if no alt tag is provided
			if(tmp.Attributes["alt"] == null && CurrentFile != null){
				tmp.AlternateText = CurrentFile.AltText;
			}
			Controls.Add(tmp);
		}
		/// <summary>
		/// Renders only the children, so WebControl's own begin and end tags are never written.
		/// </summary>
		protected override void Render(HtmlTextWriter output) {
			RenderChildren(output);
		}
		/// <summary>
		/// Example: an image file 42 with width 100, height 0 and quality 0 gives a URL with those
		/// values plus a format built from ImageFormat and WebSafe. A non-image gets the icon
		/// thumbnail scope instead, and no file gives an empty string.
		/// </summary>
		private string CreateUrl() {
			if(CurrentFile != null) {
				UrlBuilder builder = new UrlBuilder();
				builder.Id=CurrentFile.Id;
				builder.Width =ImageWidth;
				builder.Height=ImageHeight;
				if(CompressionQuality != -1)
					builder.CompressionQuality = CompressionQuality;
				if(CurrentFile.IsImage){
					builder.ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType(ImageFormat, ConversionFormatTypes.WebSafe);
				}else{
					builder.AddImageScope(ImageScopes.IconThumbnail);
				}
				return builder.ToString();

			}return string.Empty;
		}

		/// <summary>
		/// Stops at the page or at the top of the tree, and returns null when no ancestor
		/// implements IFileSource.
		/// </summary>
		private IFileSource LoadFileSource() {
			Control currNode = this.Parent;

			while(currNode != this.Page && currNode != null){
				if(currNode is IFileSource)
					return currNode as IFileSource;
				currNode = currNode.Parent;
			}
			return null;
		}
	}
}
