/*
 * Stores a chosen image as one string, "url~width~alt", and renders it in two ways. In edit mode
 * it builds a hidden text box holding the raw value, a thumbnail preview, an alt-text box and
 * select/clear buttons. It then registers the edit scripts once per page and emits a call to the
 * client constructor named by CID, passing the controls' client IDs and settings. In any other
 * render mode it writes a self-closing img tag whose URL is rebuilt with the width, height and
 * format taken from the enclosing Property control's attributes. That tag also carries the alt
 * text, CSS class and style.
 */
using System;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using EPiServer;
using EPiServer.WebControls;
using EPiServer.Util;
using EPiServer.UI.Edit;
using EPiServer.Core;
using EPiServer.Data;
using System.Web.UI.Design;
using EPiServer.PlugIn;
using EPiServer.DataAbstraction;
using Se.AlteTec;
using Se.AlteTec.Web;
using Se.AlteTec.Web.HTMLElements;
using Se.AlteTec.Web.JScript;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;
using UrlBuilder = ImageStoreNET.Classes.Util.UrlBuilder;

namespace ImageStoreNET
{
	/// <summary>
	/// Registers the type with EPiServer so editors can pick it as a property type named
	/// ImageVaultImage.
	/// </summary>
	[ PageDefinitionTypePlugIn(DisplayName="ImageVaultImage") ]
	public class ImageType : PropertyString, IPropertyFormLayout
	{
		/// <summary>
		/// Used both as the key for registering the script blocks and as the JavaScript constructor
		/// name in the emitted call.
		/// </summary>
		public static string CID = "ImageVaultNet_ImageType";

		/// <summary>
		/// Hidden input whose ID is the property Name, so its posted text becomes the property's
		/// stored value.
		/// </summary>
		private TextBox hi_propertyData;
		private HtmlImage previewImage;
		private TextBox tb_altText;
		private HtmlButton bu_selectImage;
		private HtmlButton bu_clearSelection;

		private string _ePiBasePath;
		/// <summary>
		/// Resolved on first use and cached. A RootDir of "/cms" becomes "/cms/", and a null
		/// RootDir becomes "/".
		/// </summary>
		private string EPiBasePath
		{
			get
			{
				if(_ePiBasePath == null)
				{
					// can't be in constructor due to EPiServer.Global not being initialized
					_ePiBasePath = EPiServer.Global.EPConfig.RootDir;
					if(_ePiBasePath == null)
						_ePiBasePath = "/";
					else if(!_ePiBasePath.EndsWith("/"))
						_ePiBasePath += "/";
				}
				return _ePiBasePath;
			}
		}

		private string _cropRatio;
		/// <summary>
		/// Read from the raw data of the page whose id is in the request's "id" parameter, using
		/// the property Name plus "___CropRatio"; a Name of "Main" reads "Main___CropRatio". Any
		/// exception is swallowed, and because a null result is not cached, the lookup is retried
		/// on every get.
		/// </summary>
		public virtual string CropRatio
		{
			get
			{
				if(_cropRatio == null)
				{
					try
					{
						string pageIdentifier = HttpContext.Current.Request["id"];
						if(pageIdentifier!=null)
						{
							int pageID = StringUtil.ToInt(pageIdentifier);
							if (pageID > 0)
							{
								PageReference pageRef = new PageReference(pageID);
								pageRef.LoadRawPageData = true;
								PageData pageData = Global.EPDataFactory.GetPage(pageRef);
								if (pageData != null)
								{
									_cropRatio = (string)pageData[Name + "___CropRatio"];
								}
							}
						}
					}
					catch
					{
						// Silenced
					}
				}
				return _cropRatio;
			}
		}

		public override void CreateChildControls(string renderType, Control container)
		{
			string data = this.ToString();

			// "/i.aspx?id=5~200~Logo" yields url "/i.aspx?id=5", width 200 and alt "Logo". An
			// empty first segment leaves all three unset, even if later segments exist.
			string[] parseArray = data.Split('~');

			string imageUrl  = null;
			string imageAlt = null;
			int imageWidth = 0;

			if(parseArray[0].Length > 0)
			{
				imageUrl = parseArray[0];

				if(parseArray.Length>1)
					imageWidth = StringUtil.ToInt(parseArray[1], 0);

				if(parseArray.Length>2)
					imageAlt = parseArray[2];
			}

			switch(renderType)
			{
				case "edit":
						
					PageBase currentPage = container.Parent.Page as PageBase;

					// build the editor, make sure we place it in a control which have a parent 
					// property set as a PropertyDataControl
			
					hi_propertyData = new TextBox();
					// Hidden with CSS rather than removed, so it is still posted back with the
					// form.
					hi_propertyData.Style.Add("display", "none");
					hi_propertyData.ID = Name;
					hi_propertyData.Text = this.ToString();
											
					container.Controls.Add(hi_propertyData);
					container.Controls.Add(CreateParseValidator(hi_propertyData));

					// The preview cell is as wide as the small thumbnail format.
					container.Controls.Add(new LiteralControl(@"
<table width=500 cellpadding=3>
	<tr>
		<td rowspan=2 width=" + DataFactory.Instance.SmallThumbnailFormat.Width + @">"));



					previewImage = new HtmlImage();
					previewImage.ID = "img_" + Name;
					previewImage.Border = 0;
					previewImage.Alt = "";

					if(imageUrl==null)
					{
						previewImage.Src = DataFactory.NoImageUrl;
					}
					else
					{
						// If the URL cannot be parsed, the stored URL is shown unchanged instead
						// of a small-thumbnail URL.
						UrlBuilder url = UrlBuilder.ParseUrl(imageUrl);
						
						if(url != null)
						{
							url.AddImageScope(Classes.Handlers.ImageScopes.SmallThumbnail);
							imageUrl = url.ToString();
						}


						previewImage.Src = imageUrl;

						// The info tooltip appears only when the stored width is positive.
						if(imageWidth>0)
						{
							previewImage.Alt = TranslateClass.Translate("/ImageStoreEPi/Edit/InfoText"); 
						}
					}
					previewImage.Style.Add("cursor", "hand"); 
					container.Controls.Add(previewImage);

					container.Controls.Add(new LiteralControl(@"
		</td>
		<td width=1 valign=bottom>
			<b><nobr>" + TranslateClass.Translate("/ImageStoreEPi/Edit/ImageDesc") + @"&nbsp;&nbsp;</nobr></b>
		</td>
		<td valign=bottom>"));

					tb_altText = new TextBox();
					tb_altText.ID = "tb_altText";
					tb_altText.Text = imageAlt;
					tb_altText.Attributes.Add("size","50");
					container.Controls.Add(tb_altText);

					container.Controls.Add(new LiteralControl(@"
		</td>
	</tr>
	<tr>
		<td colspan=2 valign=top>"));	

					bu_selectImage = new HtmlButton();
					bu_selectImage .ID = "bu_selectImage";
					bu_selectImage .Style.Add("font", "normal 11px tahoma");
					bu_selectImage.InnerText = TranslateClass.Translate("/ImageStoreEPi/Edit/GetButton");
					container.Controls.Add(bu_selectImage);
						
					bu_clearSelection = new HtmlButton();
					bu_clearSelection.ID = "bu_clearSelection";
					bu_clearSelection.Style.Add("font", "normal 11px tahoma");
					bu_clearSelection.InnerText = TranslateClass.Translate("/ImageStoreEPi/Edit/DisableButton");
					container.Controls.Add(bu_clearSelection);

					container.Controls.Add(new LiteralControl(@"
		</td>
	</tr>
</table>
"));								

					JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Functions), currentPage);

					// Both script includes share this one check, so they are registered together
					// once per page.
					if(!currentPage.IsClientScriptBlockRegistered(CID))
					{
						currentPage.RegisterClientScriptBlock(CID, "<Script language='JavaScript' src='" + EPiBasePath + "ImageStoreNet/Scripts/editpanel.js'></Script>");
						currentPage.RegisterClientScriptBlock(CID + "DialogManager", "<script src='" + EPiBasePath + "ImageStoreNet/Scripts/DialogManager.js' type='text/javascript'></script>");
					}
	
					// The arguments are positional; they must stay in the order the client
					// constructor expects. The client IDs are read only after the controls have
					// been added to the container.
					string script = "<Script language='JavaScript'>new " + 
                CID + "(" + 
						JScriptUtil.GetStringParameterAsJScript(hi_propertyData.ClientID) + "," +
						JScriptUtil.GetStringParameterAsJScript(previewImage.ClientID) + "," +
						JScriptUtil.GetStringParameterAsJScript(tb_altText.ClientID) + "," +
						JScriptUtil.GetStringParameterAsJScript(bu_selectImage.ClientID) + "," +
						JScriptUtil.GetStringParameterAsJScript(bu_clearSelection.ClientID) + "," +
						JScriptUtil.GetStringParameterAsJScript(DataFactory.NoImageUrl) + "," +
						JScriptUtil.GetStringParameterAsJScript(TranslateClass.Translate("/ImageStoreEPi/Edit/InvalidFormatMessage")) + "," +
						JScriptUtil.GetStringParameterAsJScript(EPiBasePath) + "," + 						
						JScriptUtil.GetStringParameterAsJScript(CropRatio) + 
						");</Script>";

					container.Controls.Add(new LiteralControl(script));

					break;
				default:
					// An empty or missing URL renders nothing at all.
					if(imageUrl != null && imageUrl.Length>0)
					{
						BeldaviaHTMLImage img = new BeldaviaHTMLImage();

						UrlBuilder url = UrlBuilder.ParseUrl(imageUrl);
						// The attribute reads below assume the container is a Property control.
						// Missing imagewidth or imageheight values become 0, and a missing
						// imageformat becomes WebSafe.
						EPiServer.WebControls.Property propertyControl = container as EPiServer.WebControls.Property;

						if(url!=null)
						{
							url.Width = StringUtil.ToInt(propertyControl.Attributes["imagewidth"], 0);
							url.Height = StringUtil.ToInt(propertyControl.Attributes["imageheight"], 0);
							url.ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType(propertyControl.Attributes["imageformat"], ConversionFormatTypes.WebSafe);
							imageUrl = url.ToString();

							// An "alt" attribute on the control overrides the stored alt text, but
							// only when the URL was parsed.
							if(propertyControl.Attributes["alt"] != null)
							{
								imageAlt = propertyControl.Attributes["alt"];
							}
						}

						img.Src = imageUrl;

						if(imageAlt != null)
						{
							img.Alt = imageAlt;
						}
						else
						{
							img.Alt = "";
						}

						string cssClass = propertyControl.CssClass;

						// CssClass takes precedence over a "class" attribute; a value that is only
						// whitespace adds no class.
						if (cssClass==null || cssClass.Length == 0)
						{
							cssClass = propertyControl.Attributes["class"];
						}
						

						if (cssClass != null && cssClass.Trim().Length > 0)
						{
							img.Attributes.Add("class",cssClass.Trim());
						}

						// Individual Style entries are copied with string values only; the raw
						// "style" attribute is used only when Style is null.
						if(propertyControl.Style != null)
						{
							System.Collections.ICollection keyList = propertyControl.Style.Keys;
							foreach(object key in keyList)
							{
								if(key is string)
								{
									string str = key as string;
									string stringVal = propertyControl.Style[str] as string;
									if(stringVal!=null)
									{
										img.Style.Add(str, stringVal);
									}
								}
							}
						}
						else if(propertyControl.Attributes["style"] != null)
						{
							img.Attributes.Add("style", propertyControl.Attributes["style"]);
						}

						string tmpTag = img.Tag.Trim();

						// Inserts " /" before the final character, so a tag such as <img src='a'>
						// becomes <img src='a' />.
						tmpTag = tmpTag.Insert(tmpTag.Length - 1, " /");

						container.Controls.Add(new LiteralControl(tmpTag));
					}
					break;
			}
		}

		public TableRowLayout RowLayout
		{
			get
			{				
				// Asks the edit form to lay this property out across two columns.
				return TableRowLayout.DoubleColumn;
			}
		}
	}
}
