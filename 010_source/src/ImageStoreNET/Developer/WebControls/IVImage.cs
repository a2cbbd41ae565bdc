/*
 * Web control that renders one image tag for a stored file. The file is resolved lazily: an
 * explicit FileId wins, then an assigned FileData, then the nearest ancestor control that
 * implements IFileSource. CreateChildControls builds a borderless image whose URL CreateUrl
 * derives from the size, aspect ratio, compression and format settings, and Render writes only
 * that child. The settings live in view state; FileData is a plain field.
 */
using System; 
using System.Web; 
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;

using ImageStoreNET.Developer.Core;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;


namespace ImageStoreNET.Developer.WebControls
{
	public class IVImage : WebControl, INamingContainer
	{
		private static readonly string IMAGE_ID = "_ivimageid";
		private static readonly string IMAGE_WIDTH = "_ivimagewidth";
		private static readonly string IMAGE_HEIGHT = "_ivimageheight";
		private static readonly string IMAGE_COMPRESSION = "_ivcompression";
		private static readonly string IMAGE_FORMAT = "_ivimageformat";
		private static readonly string IMAGE_ASPECT_RATIO = "_ivimageaspectratio";


		#region Properties

		[Bindable(true)]
		public int FileId
		{
			// -1 means no id; the constructor stores it so that this cast never meets a missing
			// entry.
			get { return (int) ViewState[IMAGE_ID]; }
			set { ViewState[IMAGE_ID] = value; }
		}

		private IVFileData _ivFileData = null;
		public IVFileData FileData
		{
			get { return _ivFileData; }
			set { _ivFileData = value; }
		}

		[Bindable(true)]
		public int ImageWidth
		{
			get { return (int) ViewState[IMAGE_WIDTH]; }
			set { ViewState[IMAGE_WIDTH] = value; }
		}

		[Bindable(true)]
		public int ImageHeight
		{
			get { return (int) ViewState[IMAGE_HEIGHT]; }
			set { ViewState[IMAGE_HEIGHT] = value; }
		}

		[Bindable(true)]
		public int CompressionQuality
		{
			get { return (int) ViewState[IMAGE_COMPRESSION]; }
			set { ViewState[IMAGE_COMPRESSION] = value; }
		}

		[Bindable(true)]
		public string ImageFormat
		{
			get { return ViewState[IMAGE_FORMAT] as string; }
			set { ViewState[IMAGE_FORMAT] = value; }
		}

		[Bindable(true)]
		public decimal AspectRatio
		{
			get { return (decimal) ViewState[IMAGE_ASPECT_RATIO]; }
			set { ViewState[IMAGE_ASPECT_RATIO] = value; }
		}

		/// <summary>
		/// Kept once found; a null result is not kept, so the lookup runs again on each read until
		/// a file turns up.
		/// </summary>
		private IVFileData _currentFile = null;
		private IVFileData CurrentFile
		{
			get
			{
				if(_currentFile == null) 
				{
					// With an id set, FileData and any parent source are ignored.
					if(FileId != -1) 
					{
						_currentFile = new IVFileData( FileId );
					}
					else if(FileData != null)
					{
						_currentFile = FileData;
					}
					else
					{
						IFileSource source = LoadFileSource();
						if(source != null)
						{
							_currentFile = source.CurrentFile;
						}
					}
				}

				return _currentFile;
			}
		}

		#endregion


		#region Constructors

		public IVImage()
		{
			FileId = -1;
			ImageWidth = 0;
			ImageHeight = 0;
			CompressionQuality = 0;
			AspectRatio = 0;
		}

		#endregion


		#region Protected Methods
    
		public override void DataBind()
		{
			//Raise OnDataBinding event
			OnDataBinding(EventArgs.Empty);

			//Generate all controls, applying any overrides
			this.Controls.Clear();
			// Dropping the old child and its view state before CreateChildControls rebuilds the
			// image from the current bound values; setting ChildControlsCreated back to true
			// afterwards stops EnsureChildControls from building it a second time.
			this.ClearChildViewState();
			this.ChildControlsCreated = false;
			this.CreateChildControls();

			//Track viewstates again, since ChildControlsCreated = false
			//doesn't turn on state tracking for new controls
			this.ChildControlsCreated = true;
			this.TrackViewState();

			for(int i = 0; i < Controls.Count; i++)
				Controls[i].DataBind();

			//rendering is handled by CreateChildControls.

		}

		protected override void CreateChildControls()
		{
			//create the image object to be displayed.
			BorderlessImage control = new BorderlessImage();
			control.ImageUrl = CreateUrl();
			control.CopyBaseAttributes(this);

			if(this.ControlStyleCreated)
				control.ApplyStyle(this.ControlStyle);

            //Fixes XHTML validation problem with missing alt attribute on img tags.
			control.GenerateEmptyAlternateText = true;
			// An alt attribute already copied from this control is kept; otherwise the file's alt
			// text is used.
			if(control.Attributes["alt"] == null && CurrentFile != null)
			{
				control.AlternateText = CurrentFile.AltText;
			}

			this.Controls.Add(control);
		}

		protected override void Render(HtmlTextWriter output)
		{
			this.RenderChildren(output);
		}


		#endregion


		#region Private Methods

		/// <summary>
		/// Creates the URL that is displayed in the image.
		/// </summary>
		private string CreateUrl() 
		{
			if(CurrentFile != null) 
			{
				UrlBuilder urlBuilder = UrlBuilder.Create();
				urlBuilder.Id = CurrentFile.Id;
				urlBuilder.Width = ImageWidth;
				urlBuilder.Height = ImageHeight;
				urlBuilder.AspectRatio = AspectRatio;

				// -1 leaves the builder's own quality in place; the constructor's default of 0 is
				// passed through.
				if(CompressionQuality != -1)
				{
					urlBuilder.CompressionQuality = CompressionQuality;
				}

				// Images get a conversion format type from ImageFormat, with the web-safe type as
				// the second argument; other files go through the icon thumbnail scope.
				if(CurrentFile.IsImage) 
				{
					urlBuilder.ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType(ImageFormat, ConversionFormatTypes.WebSafe);
				}
				else
				{
					urlBuilder.AddImageScope(ImageScopes.IconThumbnail);
				}

				return urlBuilder.ToString();
			}

			// With no file resolved, the child image is still built, with this empty URL.
			return string.Empty;
		}

		/// <summary>
		/// Walks up the parents and returns the nearest IFileSource, stopping at the page or at a
		/// control with no parent; the page itself is never tested.
		/// </summary>
		private IFileSource LoadFileSource()
		{
			Control parent = this.Parent;
			while(parent != Page)
			{
				if(parent == null) 
				{
					break;
				}

				if(parent is IFileSource)
				{
					return (IFileSource)parent;
				}

				parent = parent.Parent;
			}

			return null;
		}
		#endregion 

		
		/// <summary>
		/// A border width that was set explicitly, including one copied in through ApplyStyle, is
		/// returned unchanged.
		/// </summary>
		protected class BorderlessImage : Image
		{
			public override Unit BorderWidth
			{
				get 
				{
					//some templates doesn't like images with borders thus is border set 
					//as 0 as default 

					return base.BorderWidth.IsEmpty ? Unit.Pixel(0) : base.BorderWidth;
				}
				set
				{
					base.BorderWidth = value;
				}
			}
		}
	}
}
