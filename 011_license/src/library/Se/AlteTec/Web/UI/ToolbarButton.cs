using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Se.AlteTec.Web.JScript;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A toolbar button: an image that changes with the mouse, its selected (toggled) and disabled state, and runs
	/// ClientOnClick when clicked. Its client functions are in Functions.js (toolbarButtonSetDisabled to change state).
	/// </summary>
	public class ToolbarButton : WebControl
	{
		ToolbarButtonTypes _type = ToolbarButtonTypes.ImageButton;
		string _image, _selectedImage, _mouseOverImage, _mouseOverSelectedImage, _disabledImage, _clientOnClick;
		bool _toggleable = false;
		bool _disabled = false;

		public ToolbarButton() : base(HtmlTextWriterTag.Img)
		{}

		public ToolbarButton(ToolbarButtonTypes type) : this()
		{
			_type = type;
		}

		public ToolbarButtonTypes ToolbarButtonType
		{
			get { return _type; }
			set { _type = value; }
		}

		public string Image
		{
			get { return _image; }
			set { _image = value; }
		}

		public string SelectedImage
		{
			get { return _selectedImage; }
			set { _selectedImage = value; }
		}

		public string MouseOverImage
		{
			get { return _mouseOverImage; }
			set { _mouseOverImage = value; }
		}

		public string MouseOverSelectedImage
		{
			get { return _mouseOverSelectedImage; }
			set { _mouseOverSelectedImage = value; }
		}

		public string DisabledImage
		{
			get { return _disabledImage; }
			set { _disabledImage = value; }
		}

		/// <summary>
		/// Script run when the button is clicked while enabled.
		/// </summary>
		public string ClientOnClick
		{
			get { return _clientOnClick; }
			set { _clientOnClick = value; }
		}

		/// <summary>
		/// If set, a click switches the button between selected and not.
		/// </summary>
		public bool Toggleable
		{
			get { return _toggleable; }
			set { _toggleable = value; }
		}

		public bool Disabled
		{
			get { return _disabled; }
			set { _disabled = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Functions), Page);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			string image = _disabled && _disabledImage != null ? _disabledImage : _image;
			writer.AddAttribute(HtmlTextWriterAttribute.Src, GetUrl(image));
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			AddImageAttribute(writer, "image", _image);
			AddImageAttribute(writer, "selectedImage", _selectedImage);
			AddImageAttribute(writer, "mouseOverImage", _mouseOverImage);
			AddImageAttribute(writer, "mouseOverSelectedImage", _mouseOverSelectedImage);
			AddImageAttribute(writer, "disabledImage", _disabledImage);
			writer.AddAttribute("toggleable", _toggleable ? "true" : "false");
			writer.AddAttribute("buttonDisabled", _disabled ? "true" : "false");
			writer.AddAttribute("onmouseover", "toolbarButtonOver(this)");
			writer.AddAttribute("onmouseout", "toolbarButtonOut(this)");
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "if(toolbarButtonClick(this)){" + _clientOnClick + "}");
		}

		void AddImageAttribute(HtmlTextWriter writer, string name, string image)
		{
			if (image != null)
				writer.AddAttribute(name, GetUrl(image));
		}

		/// <summary>
		/// The image URL as the browser gets it: "~/" is resolved, other URLs are written as they are.
		/// </summary>
		string GetUrl(string image)
		{
			if (image == null)
				return "";
			return image.StartsWith("~") ? ResolveUrl(image) : image;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (_type == ToolbarButtonTypes.Link)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0)");
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				base.Render(writer);
				writer.RenderEndTag();
			}
			else
			{
				base.Render(writer);
			}
		}
	}
}
