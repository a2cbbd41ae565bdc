/*
 * Shows thumbnail images for the ids passed in repeated imageId query parameters. DataObjectIds
 * parses those ids lazily, and Images loads each one through DataFactory. Page_Load clears the
 * form and writes one img tag per image, or a translated "not found" text when none load. Three or
 * fewer images get small thumbnails; more get icon-size ones.
 */
using System;
using System.Web.UI;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Controls;
using Se.AlteTec;

namespace ImageStoreNET.Edit
{
	public class EditImageImageList : EditBaseForm
	{
		private int[] _dataObjectIds;
		private DataObjectList _images;

		protected int[] DataObjectIds
		{
			get
			{
				if (_dataObjectIds == null)
				{
					// GetValues returns every value of a repeated key, so "?imageId=3&imageId=7"
					// gives two entries.
					string[] lStrDataObjects = Request.QueryString.GetValues(ConstantStore.PARAMETER_IMAGEID);
					if (lStrDataObjects != null)
					{
						_dataObjectIds = new int[lStrDataObjects.Length];
						for (int i = 0; i < lStrDataObjects.Length; i++)
						{
							_dataObjectIds[i] = StringUtil.ToInt32(lStrDataObjects[i]);
						}
					}
					else
					{
						_dataObjectIds = new int[0]; // Fallback => No images selected in epi!
					}
				}

				return _dataObjectIds;
			}
		}

		protected DataObjectList Images
		{
			get
			{
				if (_images == null)
				{
					_images = new DataObjectList();

					foreach (int id in DataObjectIds)
					{
						DataObject dObj;
						bool success = DataFactory.Instance.GetDataObject(id, out dObj);

						// Ids that fail to load are dropped, so Images can be shorter than
						// DataObjectIds.
						if (success && dObj != null)
							_images.Add(dObj);
					}
				}

				return _images;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private string GetThumbnail(int fileId)
		{
			if (Images.Count <= 3)
			{
				return UrlFactory.GetSmallThumbnailUrl(fileId);
			}
			else return UrlFactory.GetIconThumbnailUrl(fileId);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// Removes the form's existing controls so only the generated markup is sent.
			Form.Controls.Clear();

			if (Images.Count > 0)
			{
				foreach (DataObject dObj in Images)
				{
					// Each URL gets ShowImagesControl.ClientTimeStamp as a timestamp query value,
					// and the alt text comes from GetFileToolTip.
					string html = "<img src=\"" + GetThumbnail(dObj.Id) + "?timestamp=" + ShowImagesControl.ClientTimeStamp +
								  "\" alt=\"" + ShowImagesControl.GetFileToolTip(dObj) + "\"> ";

					Form.Controls.Add(new LiteralControl(html));
				}
			}
			else
			{
				Form.Controls.Add(new LiteralControl(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ImageNotFound")));
			}
		}

		/// <summary>
		/// Hooks Page_Load to Load. OnInit calls this before base.OnInit.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
		}
	}
}
