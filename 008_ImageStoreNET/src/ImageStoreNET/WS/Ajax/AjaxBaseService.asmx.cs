/*
 * Base class for AJAX web services. Each instance applies the language from the IVLang cookie when
 * it is constructed, and it exposes the current user and the ApplicationMode2 flags read from the
 * request. Two static helpers build plain-text tooltips for a file, with tab-separated translated
 * labels and HTML-encoded values.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Services;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;

namespace ImageStoreNET.WS.Ajax
{
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	public class AjaxBaseService : WebService
	{
		public AjaxBaseService()
        {
		    // Runs on every service instance, before any method, so the TranslateClass calls below
		    // use the language from the cookie.
		    if (HttpContext.Current.Request.Cookies["IVLang"] != null)
		    {
		        string currentCulture = HttpContext.Current.Request.Cookies["IVLang"].Value;
                DataFactory.Instance.IConfig.SetLanuage(currentCulture);
            }
        }


		protected ImageStoreNET.CMS.Data.User CurrentUser
		{
			get
			{
				return DataFactory.Instance.ISecurity.CurrentUser();
			}
		}
		private ApplicationModes2? _applicationMode2;
		public ApplicationModes2 ApplicationMode2
		{
			get
			{
				if(_applicationMode2 == null)
				{
					// Read once per instance from the request parameter, with 0 passed as the
					// default.
					_applicationMode2 = (ApplicationModes2)StringUtil.ToInt(HttpContext.Current.Request["ApplicationMode2"], 0);
				}
				return _applicationMode2.Value;
			}
		}

		public bool DisableInsert
		{
			get
			{
				// True only when every bit of DisableInsert is set in ApplicationMode2.
				return (ApplicationMode2 & ApplicationModes2.DisableInsert) == ApplicationModes2.DisableInsert;
			}
		}

		public bool DisableConversionFormats
		{
			get
			{
				return (ApplicationMode2 & ApplicationModes2.DisableConversionFormats) == ApplicationModes2.DisableConversionFormats;
			}
		}

		/// <summary>
		/// Builds one "label:&lt;tabs&gt;value" line per fact. Album, user, metadata and category
		/// lines are added only when the file is a DataObject. An exception ends the build and
		/// returns the lines gathered so far, and Trim drops the trailing newline.
		/// </summary>
		public static string GetFileToolTip(DataObjectBase file)
		{
			if(file == null)
			{
				return "";
			}
			StringBuilder tooltip = new StringBuilder();

			try
			{
				var d = file as DataObject;

				if (d != null)
				{
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle") + ":\t\t" + HttpUtility.HtmlEncode(d.MetaDataDefaultValue) + "\n");
				}
				tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageID") + ":\t\t" + file.Id + "\n");
				if (d != null)
				{
					if (d.Album != null)
					{
						tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum") + "\t\t" + HttpUtility.HtmlEncode(d.Album.TranslatedName) + "\n");
						tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbumID") + ":\t" + d.AlbumId + "\n");
					}
					if (d.User != null && d.User.Name != null)
					{
						// Backslashes in the encoded user name are doubled.
						tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/AddedBy") + ":\t" + HttpUtility.HtmlEncode(d.User.Name).Replace(@"\", @"\\") + "\n");
					}
				}

				// Images show Format, or an empty string when it is null; other files show their
				// original extension in upper case.
				tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Format") + "\t\t" + HttpUtility.HtmlEncode(file.IsImage ? (file.Format ?? "") : file.OriginalFileExtension.ToUpper()) + "\n");
				if (file.IsImage)
				{
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Width") + "\t\t" + file.Width + "px\n");
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Height") + "\t\t" + file.Height + "px\n");
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Resolution") + "\t" + file.FormatInfo.Resolution + "\n");
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Depth") + "\t" + file.FormatInfo.Depth + "\n");
				}
				tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/OriginalName") + "\t" + HttpUtility.HtmlEncode(file.OriginalFilename) + "\n");
				if (file.FormatInfo != null)
				{
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Filesize") + "\t\t" + DataFactory.ConvertFileSize(file.FormatInfo.FileSize) + "\n");
				}

				if (d != null)
				{
					tooltip.Append("\n" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/MetadataHeading") + "\n");
					// Files in an album use the album's metadata and the rest use their own;
					// entries with empty values are skipped.
					if (d.AlbumId > 0)
					{
						var mdl = d.AlbumMetaData;
						foreach (MetaData md in mdl)
						{
							if (md.Value != null && md.Value.Length > 0)
							{
								tooltip.Append(HttpUtility.HtmlEncode(md.Name) + ":\t\t" + HttpUtility.HtmlEncode(md.Value) + "\n");
							}
						}
					}
					else
					{
						var mdl = d.MetaData;
						foreach (MetaData md in mdl)
						{
							if (md.Value != null && md.Value.Length > 0)
							{
								tooltip.Append(HttpUtility.HtmlEncode(md.Name) + ":\t\t" + HttpUtility.HtmlEncode(md.Value) + "\n");
							}
						}
					}

					if (d.Categories != null && d.Categories.Count > 0)
					{
						tooltip.Append("\n" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageCategories") + "\n");
						// Categories go on one line, separated by ", ".
						for (int i = 0; i < d.Categories.Count; i++)
						{
							if (i > 0)
							{
								tooltip.Append(", ");
							}
							tooltip.Append(HttpUtility.HtmlEncode(d.Categories[i].TranslatedName));
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return tooltip.ToString().Trim();
		}

		/// <summary>
		/// Short version of GetFileToolTip with only the title and the ID, separated by CRLF.
		/// </summary>
		public static string GetFileToolTipLight(DataObjectBase file)
		{
			if (file == null)
			{
				return "";
			}
			StringBuilder tooltip = new StringBuilder();

			try
			{
				var d = file as DataObject;

				if (d != null)
				{
					// After HTML encoding, six numeric entities are turned back into their letters
					// so they display as text, while other encoded characters stay as entities.
					tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle") + ":\t" + HttpUtility.HtmlEncode(d.MetaDataDefaultValue)
						.Replace("&#197;", "Å")
						.Replace("&#196;", "Ä")
						.Replace("&#214;", "Ö")
						.Replace("&#229;", "å")
						.Replace("&#228;", "ä")
						.Replace("&#246;", "ö")
						+ "\r\n");
				}
				tooltip.Append(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageID") + ":\t" + file.Id);
				
			}
			catch (Exception)
			{
			}
			return tooltip.ToString().Trim();
		}

	}
}
