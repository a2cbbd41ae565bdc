/*
 * Provides a page property that stores an ImageVault image reference as one string of the form
 * "url~originalImageId~altText". In edit mode it builds a hidden field holding the raw value, a
 * preview image, an alt text box and select/clear buttons, then emits a script that wires those
 * elements to a client-side editor object. In view mode it rewrites the stored URL using width,
 * height, format and other attributes from the hosting Property control and writes a self-closed
 * img tag. Base path, crop ratio and UI culture are looked up lazily and cached on the instance.
 */
using System;
using System.ComponentModel;
using System.Web;
using EPiServer;
using EPiServer.Core;
using System.Drawing.Design;
using EPiServer.WebControls;
using EPiServer.WebControls.Admin;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Se.AlteTec;
using EPiServer.DataAbstraction;
using Se.AlteTec.Web.JScript;
using Se.AlteTec.Web.HTMLElements;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Web;
using ConversionFormatType = ImageStoreNET.Classes.Data.ConversionFormatType;
using ConversionFormatTypes = ImageStoreNET.Classes.Data.ConversionFormatTypes;
using ConversionFormatTypeFactory = ImageStoreNET.Classes.Data.ConversionFormatTypeFactory;
using TranslateClass = ImageStoreNET.Classes.TranslateClass;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;
using UrlBuilder = ImageStoreNET.Classes.Util.UrlBuilder;
using EPiServer.Editor;
using EPiServer.Web;
using ImageVault.Core.Constants;

namespace ImageStoreNET
{
	[Serializable]
   [EPiServer.PlugIn.PageDefinitionTypePlugIn(
		DisplayName = "ImageVaultImage")]
	public class ImageType : PropertyString, IPropertyFormLayout
	{
        /// <summary>
        /// Used both as the script block registration key and as the name of the client-side
        /// constructor invoked in edit mode.
        /// </summary>
        public static string CID = "ImageVaultNet_ImageType";
		private TextBox hi_propertyData;
		private HtmlImage previewImage;
		private TextBox tb_altText;
		private HtmlButton bu_selectImage;
		private HtmlButton bu_clearSelection;
      private string _ePiBasePath;

       /// <summary>
       /// Lazily reads the configured root directory and guarantees a trailing slash, e.g. "/cms"
       /// becomes "/cms/", and null becomes "/".
       /// </summary>
       private string EPiBasePath
       {
           get
           {
               if (_ePiBasePath == null)
               {
                   _ePiBasePath = DataFactory.Instance.IConfig.RootDir();
                   if (_ePiBasePath == null)
                   {
                       _ePiBasePath = "/";
                   }
                   else if (!_ePiBasePath.EndsWith("/"))
                   {
                       _ePiBasePath += "/";
                   }
               }
               return _ePiBasePath;
           }
       }
       /// <summary>
       /// Parses the stored value: "a.jpg~42~A cat" gives url "a.jpg", id 42, alt "A cat"; an empty
       /// first segment leaves url null, id 0 and alt empty, ignoring the rest.
       /// </summary>
       private class IVImageData
		{
			private int _originalImageId = 0;
         private string _imageUrl = String.Empty;
         private string _altText = String.Empty;

			public IVImageData( string data )
			{
				string[] bits = data.Split('~');
				_imageUrl = null;
            _altText = String.Empty;
				_originalImageId = 0;
				if ( bits[0].Length > 0 )
				{
					_imageUrl = bits[0];
					if ( bits.Length > 1 )
					{
						// Passes 0 as the default for a missing or non-numeric id.
						_originalImageId = StringUtil.ToInt( bits[1], 0 );
					}
					if ( bits.Length > 2 )
					{
						_altText = bits[2];
					}
				}
			}

			public string imageUrl
			{
				get { return _imageUrl; }
				set {_imageUrl = value;}
			}

			public string altText
			{
            get { return _altText; }
            set { _altText = value; }
			}

			public int originalImageId
			{
            get { return _originalImageId; }
            set { _originalImageId=value; }
			}
		}

      private string _cropRatio = null;

       /// <summary>
       /// Reads the editing page from the "id" request parameter and returns that page's property
       /// named after this one plus "___CropRatio", e.g. "MainImage___CropRatio".
       /// </summary>
       public virtual string CropRatio
       {
           get
           {
               if (_cropRatio == null)
               {
                   try
                   {
                       string pageIdString = HttpContext.Current.Request["id"];

                       if (pageIdString != null)
                       {
                           int pageId = StringUtil.ToInt(pageIdString);
                           if (pageId > 0)
                           {
                               PageReference pageRef = new PageReference(pageId);

                               PageData pageData = Global.EPDataFactory.GetPage(pageRef);

                               if (pageData != null)
                               {
                                   _cropRatio = (string)pageData[Name + "___CropRatio"];
                               }
                           }
                       }
                   }
                   catch { };
               }

               return _cropRatio;
           }
       }

       private string _currentUICultureName;

       public virtual string CurrentUICultureName
       {
           get
           {
               // An empty name is treated like null, so an empty result from the security service
               // is re-queried each time.
               if (String.IsNullOrEmpty(_currentUICultureName))
               {
                   _currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
               }
               return _currentUICultureName;
           }
       }

		#region Properties

		public override object Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				// Non-string values parse as "", so they are stored as an empty string.
				IVImageData iv = new IVImageData( value as string ?? "" );
				// A missing URL or the literal "null" in any letter case clears the property
				// instead of storing a dangling reference.
				if ( String.IsNullOrEmpty(iv.imageUrl)  || iv.imageUrl.ToUpper().Equals( "NULL") )
				{
					base.Value = String.Empty;
				}
				else
				{
					base.Value = value;
				}
			}
		}
		#endregion Properties

		public override void CreateChildControls( string renderType, Control container )
		{
			// Both branches start from the parsed form of the current stored value.
			IVImageData iv = new IVImageData( this.ToString() );
			switch ( renderType )
			{
				case "edit":
					// Edit mode requires the container's page to be an EPiServer PageBase, since
					// script registration goes through it.
					PageBase p = (PageBase) container.Parent.Page;
					hi_propertyData = new TextBox();
					// The field is hidden but posts back under the property name, so the client
					// script writes the edited value into it.
					hi_propertyData.Style.Add("display","none");
					hi_propertyData.ID = base.Name;
					hi_propertyData.Text = this.ToString();
					container.Controls.Add(hi_propertyData);
					container.Controls.Add(CreateParseValidator(hi_propertyData));
					
					container.Controls.Add( 
						new LiteralControl( "\r\n<table width=500 cellpadding=3>\r\n\t<tr>\r\n\t\t<td rowspan=2 width=" +
												DataFactory.Instance.SmallThumbnailFormat.Width + 
												">" ) 
						);

					previewImage = new HtmlImage();
					previewImage.ID = "img_" + base.Name;
					previewImage.Border = 0;
					previewImage.Alt = "";

					 
					// No stored URL shows the placeholder image; otherwise a parseable URL is
					// widened to the small and medium image scopes for the preview.
					if ( iv.imageUrl == null )
					{
						previewImage.Src = DataFactory.NoImageUrl;
					}
					else
					{
						UrlBuilder u = UrlBuilder.ParseUrl(iv.imageUrl);
						if (u != null)
						{
							u.AddImageScope(ImageScopes.Small|ImageScopes.Medium);
							iv.imageUrl = u.ToString();
						}
						previewImage.Src = iv.imageUrl;
						// Only images with a positive original id get the info tooltip.
						if ( iv.originalImageId > 0 )
						{
							previewImage.Alt = TranslateClass.Translate("/ImageStoreEPi/Edit/InfoText");
						}
					}
					previewImage.Style.Add("cursor","hand");
					container.Controls.Add( previewImage );

					container.Controls.Add( 
						new LiteralControl( "\r\n\t\t</td>\r\n\t\t<td width=1 valign=bottom>\r\n\t\t\t<b><nobr>" +
												TranslateClass.Translate("/ImageStoreEPi/Edit/ImageDesc") +
												"&nbsp;&nbsp;</nobr></b>\r\n\t\t</td>\r\n\t\t<td valign=bottom>"
												)
						);

					tb_altText = new TextBox();
					tb_altText.ID = "tb_altText";
					tb_altText.Text = iv.altText;
					tb_altText.Attributes.Add("size","50");
					container.Controls.Add( tb_altText );

					container.Controls.Add( 
						new LiteralControl( "\r\n\t\t</td>\r\n\t</tr>\r\n\t<tr>\r\n\t\t<td colspan=2 valign=top>" )
						);

					bu_selectImage = new HtmlButton();
					bu_selectImage.ID = "bu_selectImage";
					bu_selectImage.Style.Add("font","normal 11px tahoma");
					bu_selectImage.InnerText = TranslateClass.Translate("/ImageStoreEPi/Edit/GetButton");
					container.Controls.Add( bu_selectImage );

					bu_clearSelection = new HtmlButton();
					bu_clearSelection.ID = "bu_clearSelection";
					bu_clearSelection.Style.Add("font","normal 11px tahoma");
					bu_clearSelection.InnerText = TranslateClass.Translate("/ImageStoreEPi/Edit/DisableButton");
					container.Controls.Add( bu_clearSelection );
					container.Controls.Add( 
						new LiteralControl( "\r\n\t\t</td>\r\n\t</tr>\r\n</table>\r\n") 
						);

					JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Se.AlteTec.Web.JScript.Functions),p);
					// The external editor script is registered once per page, however many image
					// properties are edited on it.
					if(!p.IsClientScriptBlockRegistered(CID))
					{
                  p.RegisterClientScriptBlock(CID, "<Script language='JavaScript' src='"+EPiBasePath+"ImageStoreNet/Scripts/editpanel.js'></Script>");
					}

                   string rs = "<script src='" + DataFactory.Instance.IConfig.RootDir() + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>";
					// Built after every control is added to the container, because each ClientID
					// depends on the control's place in the naming hierarchy.
					rs = rs + 
						"<script type=\"text/javascript\">new " + CID + "(" +
						JScriptUtil.GetStringParameterAsJScript(hi_propertyData.ClientID)+","+
						JScriptUtil.GetStringParameterAsJScript(previewImage.ClientID)+","+
						JScriptUtil.GetStringParameterAsJScript(tb_altText.ClientID)+","+
						JScriptUtil.GetStringParameterAsJScript(bu_selectImage.ClientID)+","+
						JScriptUtil.GetStringParameterAsJScript(bu_clearSelection.ClientID)+","+
						JScriptUtil.GetStringParameterAsJScript(DataFactory.NoImageUrl)+","+
						JScriptUtil.GetStringParameterAsJScript(TranslateClass.Translate("/ImageStoreEPi/Edit/InvalidFormatMessage"))+","+
						JScriptUtil.GetStringParameterAsJScript(EPiBasePath)+","+
                        JScriptUtil.GetStringParameterAsJScript(CropRatio) + "," +
                        JScriptUtil.GetStringParameterAsJScript(CurrentUICultureName) +
						");</Script>";


						container.Controls.Add(new LiteralControl(rs));
					return;
				default:
					// View mode renders nothing when there is no stored URL.
					if ( (iv.imageUrl != null) && (iv.imageUrl.Length > 0) )
					{
                        var image = new BeldaviaHTMLImage();
                        UrlBuilder u = UrlBuilder.ParseUrl(iv.imageUrl);
						Property c = container as Property;
						if (u != null)
						{
							// Missing attributes fall back to 0 for width, height and ratio, false
							// for unsharp mask, true for keep aspect ratio and no conversion
							// format.
							u.Width = StringUtil.ToInt( c.Attributes["imagewidth"], 0 );
							u.Height = StringUtil.ToInt( c.Attributes["imageheight"], 0 );
							u.UnsharpMask = StringUtil.ToBool( c.Attributes["unsharpmask"], false );
							u.PreserveAspectRatio = StringUtil.ToBool( c.Attributes["keepaspectratio"], true );
							u.AspectRatio = StringUtil.ToDecimal( c.Attributes["aspectratio"], 0 );
							u.ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType( c.Attributes["imageformat"], ConversionFormatTypes.None );
							iv.imageUrl = u.ToString();
							// An "alt" attribute on the control overrides the alt text saved with
							// the value.
							if (c.Attributes["alt"] != null)
							{
								iv.altText = c.Attributes["alt"];
							}
						}
						image.Src = iv.imageUrl;
						if ( iv.altText != null )
						{
							image.Alt = iv.altText;
						}
						else
						{
							image.Alt = "";
						}
						// CssClass wins over a "class" attribute; the chosen value is trimmed and
						// skipped when blank.
						string cssclass = c.CssClass;
						if ( cssclass == null || cssclass.Length == 0 )
						{
							cssclass = c.Attributes["class"];
						}
						if ( cssclass != null && cssclass.Trim().Length > 0 )
						{
                           image.Attributes.Add("class", cssclass.Trim());
						}
						
						// Typed style entries are copied key by key; the raw "style" attribute is
						// used only when there is no style collection.
						if ( c.Style != null )
						{
							System.Collections.ICollection keys = c.Style.Keys;
							foreach ( object keyObject in keys)
							{
								string key = keyObject as string;
								if ( key != null )
								{
									string val = c.Style[key];
									if ( val != null )
									{
                              image.Style.Add(key,val);
									}
								}
							}
						}
						else if ( c.Attributes["style"] != null )
						{
							image.Attributes.Add("style", c.Attributes["style"]);
						}

						string tag = image.Tag.Trim();
						// Turns the tag into a self-closing one by inserting before its last
						// character, e.g. "<img src='a.jpg'>" becomes "<img src='a.jpg' />".
						tag = tag.Insert(tag.Length-1," /");
						container.Controls.Add(new LiteralControl(tag));
					}
					return;
			}
		}

        /// <summary>
        /// Asks the edit form to lay this property out in the wide row style, which the
        /// three-column edit table needs.
        /// </summary>
        public TableRowLayout RowLayout
        {
            get
            {
                return TableRowLayout.Wide;
            }
        }
	}
}
