/*
 * Exposes script-callable web methods that list, search, describe, edit and delete stored files
 * and create albums, returning response objects to a browser client. GetImages, SimpleSearch,
 * ShowAdvancedSearchResult and PreSelectFile each gather a DataObjectList from
 * DataFactory.Instance and hand it to CreateList. CreateList sorts, filters by category and pages
 * that list, builds pagination links through CreatePagination, and decides change rights. Negative
 * album IDs act as pseudo-albums that pick the data source and the paging rules. File lookups go
 * through GetDataObject, which tries a cache frame before the data factory. SaveFileProperties
 * parses tab-separated metadata and colon-separated category strings and validates every file
 * before it writes any update.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.ComponentModel;


using System.Web.Script.Serialization;
using Se.AlteTec;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;



namespace ImageStoreNET.WS.Ajax
{
	[
	WebService(Namespace="http://tempuri.org/"),
	WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1),
	ToolboxItem(false),	//	Prevents it appearing in the IDE.
	System.Web.Script.Services.ScriptService
	]
	
	public class AjaxImageService : ImageStoreNET.WS.Ajax.AjaxBaseService
	{
		#region | Private static fields |

		const string toggleOnEvent = "onmousedown";
		/// <summary>
		/// Shared log4net logger for the type. ShowAdvancedSearchResult logs failures through it,
		/// and SaveFileProperties writes size-check traces only when debug logging is enabled.
		/// </summary>
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(AjaxImageService));
		
		#endregion

		#region | Private Private Fields |
		/// <summary>
		/// Backing fields for the lazily filled properties below. Each stays null until its getter
		/// first runs, then keeps that value for the lifetime of this service instance.
		/// </summary>
		private string _titleColumnName;
		private string _conversionFormatURLString;
		private string _uRLParameterWidth;
		private string _uRLParameterHeight;
		private string _uRLParameterDownload;
		private string _uRLParameterScope;
		private string _errorMessageSystemRestrictsImagesToMaxWidthHeight;
		private string _errorMessageConversionFormatAndWidhtHeightSelectedForImages;
		private string _errorMessageNoConversionFormatOrWidthHeightSelectedForImages;
		private string _errorMessageWidthHeightForImagesMustBeIntegerValues;

		/// <summary>
		/// Used as the result limit of the album -6 query in GetImages, and again by CreateList
		/// when it cuts the -6 list with SubList.
		/// </summary>
		private const int numberOfLatestFilesToShow = 12;//Maximum number of images to show as 'Latest' if the 'Sort files by' is set to 'Latest added first'.
		#endregion

		#region | Private Properties |

		/// <summary>
		/// Scans the metadata list in order and takes the translated name of the first entry with
		/// DefaultShow set. If no entry is flagged, it falls back to a translated filename label.
		/// The result is cached in _titleColumnName, so later metadata changes are not seen by this
		/// instance.
		/// </summary>
		private string TitleColumnName
		{
			get
			{
				if (_titleColumnName == null)
				{
					MetaDataList metadataList = DataFactory.Instance.MetaData;
					for (int i = 0; i < metadataList.Count; i++)
					{
						if (metadataList[i].DefaultShow)
						{
							_titleColumnName = metadataList[i].TranslatedName;
							break;
						}
					}
					if (_titleColumnName == null)
					{
						_titleColumnName = ImageStoreNET.Classes.TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/TitleColumnFilename", "Name");						
					}
				}
				return _titleColumnName;
			}
		}

		/// <summary>
		/// Query-parameter names are served through null-checked lazy getters; each getter returns
		/// the same literal on every call.
		/// </summary>
		private string ConversionFormatURLString
		{
			get
			{
				if (_conversionFormatURLString == null)
				{
					_conversionFormatURLString = "conversionFormat";				
				}
				return _conversionFormatURLString;
			}
		}

		private string URLParameterWidth
		{
			get
			{
				if (_uRLParameterWidth == null)
				{
					_uRLParameterWidth= "width";				
				}
				return _uRLParameterWidth;
			}
		}

		private string URLParameterHeight
		{
			get
			{
				if (_uRLParameterHeight == null)
				{
					_uRLParameterHeight= "height";				
				}
				return _uRLParameterHeight;
			}
		}

		private string URLParameterDownload
		{
			get
			{
				if (_uRLParameterDownload == null)
				{
					_uRLParameterDownload= "download";				
				}
				return _uRLParameterDownload;
			}
		}

		private string URLParameterScope
		{
			get
			{
				if (_uRLParameterScope == null)
				{
					_uRLParameterScope= "scope";				
				}
				return _uRLParameterScope;
			}
		}

		/// <summary>
		/// Builds the size-limit message once. The translated text, or the English fallback, has
		/// its $MAXIMAGEWIDTH$ and $MAXIMAGEHEIGHT$ tokens replaced with the current limits, so
		/// limits of 800 and 600 give "...restrict images to 800 x 600 pixels". Because the result
		/// is cached, limit changes made later are not reflected for this instance.
		/// </summary>
		protected string ErrorMessageSystemRestrictsImagesToMaxWidthHeight
		{
			get
			{
				if (_errorMessageSystemRestrictsImagesToMaxWidthHeight == null)
				{
					_errorMessageSystemRestrictsImagesToMaxWidthHeight = LinkPropertiesTranslate("ErrorMessageSystemRestrictsImagesToMaxWidthHeight", "The system settings restrict images to $MAXIMAGEWIDTH$ x $MAXIMAGEHEIGHT$ pixels");
					_errorMessageSystemRestrictsImagesToMaxWidthHeight = _errorMessageSystemRestrictsImagesToMaxWidthHeight.Replace("$MAXIMAGEWIDTH$", DataFactory.Instance.MaxImageWidth.ToString()).Replace("$MAXIMAGEHEIGHT$", DataFactory.Instance.MaxImageHeight.ToString());				
				}
				return _errorMessageSystemRestrictsImagesToMaxWidthHeight;
			}
		}

		/// <summary>
		/// Like the messages after it, this is looked up through LinkPropertiesTranslate with the
		/// English text as fallback and cached after first use.
		/// </summary>
		protected string ErrorMessageConversionFormatAndWidhtHeightSelectedForImages
		{
			get
			{
				if (_errorMessageConversionFormatAndWidhtHeightSelectedForImages == null)
				{
					_errorMessageConversionFormatAndWidhtHeightSelectedForImages = LinkPropertiesTranslate("ErrorMessageConversionFormatAndWidhtHeightSelectedForImages", "You can not select both a conversion format and with/height for the thumbnails.");				
				}
				return _errorMessageConversionFormatAndWidhtHeightSelectedForImages;
			}
		}

		protected string ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages
		{
			get
			{
				if (_errorMessageNoConversionFormatOrWidthHeightSelectedForImages == null)
				{
					_errorMessageNoConversionFormatOrWidthHeightSelectedForImages = LinkPropertiesTranslate("ErrorMessageNoConversionFormatOrWidthHeightSelectedForImages", "Select a conversion format or with/height for the images.");				
				}
				return _errorMessageNoConversionFormatOrWidthHeightSelectedForImages;
			}
		}

		protected string ErrorMessageWidthHeightForImagesMustBeIntegerValues
		{
			get
			{
				if (_errorMessageWidthHeightForImagesMustBeIntegerValues == null)
				{
					_errorMessageWidthHeightForImagesMustBeIntegerValues = LinkPropertiesTranslate("ErrorMessageWidthHeightForImagesMustBeIntegerValues", "Width/height for the images must be entered as integer values.");				
				}
				return _errorMessageWidthHeightForImagesMustBeIntegerValues;
			}
		}

		#endregion

		#region | WebMethods |

		/// <summary>
		/// List all images for a certain album
		/// </summary>
		/// <param name="albumID"></param>
		/// <param name="listStyle"></param>
		/// <returns></returns>
		[WebMethod]
		public ImageListResponse GetImages(string controlClientID, int albumID, int listStyle, string username, int applicationMode, int sortBy, bool showArchivedFiles, int categoryID, bool makeDraggable, int hitsPerPage, int currentStep)
		{
			// Chooses the source list by albumID: the negative values handled here select
			// pseudo-albums, and any other value reads that album directly. Every branch ends in
			// CreateList, which receives the same albumID so it can apply that source's sorting,
			// paging and rights rules.
			DataObjectList allImages;
			// Only this branch passes the client-supplied username to the query, alongside
			// CurrentUser.
			if (albumID == -1) //File drawer is chosen
				allImages = DataFactory.Instance.GetImages(-1, ArchiveSearchOptions.NotArchived, 0, true, false, username, CurrentUser, true);
			else if (albumID == -4) //Reference bank is chosen
			{
				allImages = DataFactory.Instance.GetImages(albumID, ArchiveSearchOptions.NotArchived, 0, true, false, CurrentUser, true);
			}
			else if (albumID == -5) //Favorite albums
			{
				// Favourites come from the IVFavoritAlbums request cookie as a comma-separated ID
				// list. Each part goes through StringUtil.ToInt, and non-positive results are
				// skipped. Each ID is resolved with GetDataObject, and the object is kept only if
				// the user's direct rights on its album include bit 16.
				allImages = new DataObjectList();

				// With no HTTP context the list stays empty, and CreateList then returns its
				// no-hits HTML.
				if (HttpContext.Current != null)
				{
					HttpCookie getCookie = HttpContext.Current.Request.Cookies["IVFavoritAlbums"];
					if (getCookie != null)
					{
						string value = getCookie.Value;
						if (value != null && value.Length > 0)
						{
							string[] parts = value.Split(new char[] { ',' });
							if (parts != null && parts.Length > 0)
							{
								foreach (string part in parts)
								{
									int favoritAlbumID = StringUtil.ToInt(part);

									if (favoritAlbumID > 0)
									{
										DataObject selectedFile;
										if (DataFactory.Instance.GetDataObject(favoritAlbumID, out selectedFile))
										{
											int rights = DataFactory.Instance.GetDirectUserRights(selectedFile.AlbumId, CurrentUser);
											if ((rights & 16) == 16)
											{
												allImages.Add(selectedFile);
											}
										}
									}
								}
							}
						}
					}

				}
			}
			else if (albumID == -6) //Latest created
			{
				// The query uses album 0, empty search text and no category or metadata filters,
				// and is capped at numberOfLatestFilesToShow. The typed null local makes overload
				// resolution pick the overload whose category parameter is an ICategoryList.
				ICategoryList categoriesParam = null;
				allImages = DataFactory.Instance.GetImages(0, ArchiveSearchOptions.NotArchived, "", categoriesParam, SearchConditions.Or, new MetaDataList(), null, null, AddedBySearchOptions.MatchEachWord, true, false, string.Empty, CurrentUser, true, numberOfLatestFilesToShow);
				sortBy = 5;//Has to be set according to how the above search order the result.
			}
			else
			{
				// For a regular album, showArchivedFiles switches the archive option from
				// NotArchived to Invalid. Only a non-archived, non-empty listing feeds its count
				// back through CheckAndUpdateAlbumCount, so the count passed is always a count of
				// non-archived files.
				allImages = DataFactory.Instance.GetImages(albumID, (showArchivedFiles) ? ArchiveSearchOptions.Invalid : ArchiveSearchOptions.NotArchived, 0, true, true, CurrentUser, false);
				if (!showArchivedFiles && allImages != null && allImages.Count > 0)
					DataFactory.Instance.CheckAndUpdateAlbumCount(albumID, allImages.Count);
			}

			// CreateList handles a null or empty list itself, so none of the branches above check
			// for that.
			return CreateList(allImages, controlClientID, albumID, categoryID, applicationMode, makeDraggable, listStyle, sortBy, hitsPerPage, currentStep, CurrentUser);
		}

		/// <summary>
		/// Builds a download URL for one file in the requested conversion format. UrlBuilder
		/// produces the text, and it is returned in the HTML field of the response.
		/// </summary>
		[WebMethod]
		public AjaxResponse GetDownloadUrl(int fileId, int conversionFormatId)
		{
			AjaxResponse response = new AjaxResponse();
			UrlBuilder ub = UrlBuilder.Create();
			ub.ConversionFormatId = conversionFormatId;
			ub.Id = fileId;
			ub.Download = true;
			response.HTML = ub.ToString();
			return response;
		}

		/// <summary>
		/// Returns one FileInformation for each ID that resolves through GetDataObject. Unresolved
		/// IDs are dropped, so the result can be shorter than fileIDs and positions need not line
		/// up. With no HTTP context the result is an empty array.
		/// </summary>
		[WebMethod]
		public FileInformation[] GetFileInformation(int[] fileIDs, int conversionFormatID, bool webSafe, bool applySizeRestriction)
		{
			List<FileInformation> files = new List<FileInformation>();
			HttpContext context = HttpContext.Current;

			if (context != null)
			{
				foreach (int fileID in fileIDs)
				{
					DataObject file = GetDataObject(fileID);

					if (file != null)
					{
						FileInformation fileInformation = new FileInformation()
						{
							AlbumName = (file.Album != null) ? file.Album.Name : "",
							ID = fileID,
							Title = file.MetaDataDefaultValue,
							AltText = file.AltText,
							OriginalFilename = file.OriginalFilename,
							OriginalFileExtension = file.OriginalFileExtension,
							IsNoneConvertable = file.IsNoneConvertable,
							IsImage = file.IsImage
						};

						UrlBuilder ub = UrlBuilder.Create();
						// Sizing applies only to convertible images; every other file gets a URL
						// built from its ID alone.
						if (file.IsImage && !file.IsNoneConvertable)
						{
							// newSize starts at the original size and is replaced by the
							// conversion format's output size when a format is given. The size
							// restriction below compares this target size, not the original, with
							// MaxImageWidth and MaxImageHeight.
							System.Drawing.Size newSize = new System.Drawing.Size(file.Width, file.Height);
							if (conversionFormatID > 0)
							{
								ub.ConversionFormatId = conversionFormatID;
								ConversionFormat cFormat = DataFactory.Instance.GetConversionFormat(conversionFormatID);
								newSize = ImageUtil.GetImageSize(file.Width, file.Height, cFormat);
								// Both dimensions must be strictly smaller and the crop/zoom
								// option must be on. For example, 1600x1200 converted to 800x1200
								// gives false, because the height did not shrink.
								fileInformation.IsSmallerThanOriginal = (newSize.Width < file.Width && newSize.Height < file.Height && DataFactory.Instance.UseCropZoomOption);
							}

							// A limit of 0 or less means no limit, and each axis is clamped on its
							// own. For a target of 2000x500 with limits 1024x768, only ub.Width is
							// set to 1024 and the height is left unset on the URL.
							if (applySizeRestriction)
							{
								if (DataFactory.Instance.MaxImageWidth > 0 && newSize.Width > DataFactory.Instance.MaxImageWidth)
								{
									ub.Width = DataFactory.Instance.MaxImageWidth;
								}

								if (DataFactory.Instance.MaxImageHeight > 0 && newSize.Height > DataFactory.Instance.MaxImageHeight)
								{
									ub.Height = DataFactory.Instance.MaxImageHeight;
								}
							}
						}

						ub.Id = fileID;
						if (webSafe)
						{
							// webSafe sets the format type on the URL whether or not the file is
							// an image.
							ub.ConversionFormatType = ConversionFormatTypes.WebSafe;
						}
						fileInformation.URL = ub.ToString();

						files.Add(fileInformation);
					}
				}
			}

			// Copies the collected list into the returned array in the same order.
			FileInformation[] returnArr = new FileInformation[files.Count];
			for (int j = 0; j < files.Count; j++)
			{
				returnArr[j] = files[j];
			}

			return returnArr;
		}

        /// <summary>
        /// Called when a user want to save a cropped and zoomed image
        /// </summary>
        /// <param name="fileIDs"></param>
        /// <param name="conversionFormatID"></param>
        /// <param name="webSafe"></param>
        /// <param name="applySizeRestriction"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="zoom"></param>
        /// <param name="copyToEdited"></param>
        /// <returns></returns>
        [WebMethod]
		public FileInformation[] GetFileInformationForCroppedAndZoomedImage(int[] fileIDs, int conversionFormatID, bool webSafe, bool applySizeRestriction, int x, int y, double zoom, bool copyToEdited)
		{
			// Returns an empty array when there is no HTTP context or no IDs, before any user or
			// conversion format is looked up.
			HttpContext context = HttpContext.Current;
			if (context == null || fileIDs == null || fileIDs.Length == 0)
			{
				return new FileInformation[] { };
			}

			List<FileInformation> files = new List<FileInformation>();
			// The user's name is passed to every GetTempFile call. When the result is not copied
			// to the edited store, the name is also prefixed to the temp file name in the URL
			// path.
			ImageStoreNET.CMS.Data.User currentUser = DataFactory.Instance.ISecurity.CurrentUser();
			// All files share this one format, which supplies both the crop size and the final
			// conversion.
			ConversionFormat cFormat = DataFactory.Instance.GetConversionFormat(conversionFormatID);

			foreach (int fileID in fileIDs)
			{
				DataObject file = GetDataObject(fileID);

				if (file != null)
				{
					string pathToImage = System.IO.Path.Combine(DataFactory.Instance.ImagePath, file.Filename);
					// Save new image
					System.IO.FileInfo tempCmyk = DataFactory.Instance.GetTempFile(currentUser.Name, pathToImage);
					// cropSize is the output size in pixels that this format gives for this file.
					System.Drawing.Size cropSize = ImageUtil.CalculateCropSize(cFormat, fileID);

					// The source box is the crop size scaled by 100/zoom, so zoom acts as a
					// percentage. With cropSize 400x300, zoom 50 and offset (10,20), the box runs
					// from (10,20) to (810,620), twice the output size in each direction.
					int scaleX2 = (int)Math.Round(cropSize.Width * 100 / zoom, 0) + x;
					int scaleY2 = (int)Math.Round(cropSize.Height * 100 / zoom, 0) + y;

					// Crop original image to correct width/length
					DataFactory.Instance.ImageConverter.ImageManipulation(
						"SCALEANDCROP",
						String.Format("X1={0},Y1={1},X2={2},Y2={3},W={4},H={5},Quality=100", x, y, scaleX2, scaleY2, cropSize.Width, cropSize.Height),
						pathToImage,
						tempCmyk.FullName,
						ImageStoreNET.Classes.Handlers.ImageScopes.None);

					// Convert original to conversionFormat
					System.IO.FileInfo temp = DataFactory.Instance.GetTempFile(currentUser.Name, tempCmyk.FullName);
					// Two temp files are chained: the SCALEANDCROP output, then its conversion to
					// cFormat. The first is deleted once the second has been written.
					DataFactory.Instance.ImageConverter.ConvertImage(cFormat, tempCmyk.FullName, temp.FullName, ImageStoreNET.Classes.Handlers.ImageScopes.None);
					DataFactory.DeleteFile(tempCmyk, "GetFileInformationForCroppedAndZoomedImage, fileID=" + fileID);

					// With copyToEdited, the converted file is copied into the edited store, the
					// returned path replaces pathToImage, and the temp copy is deleted. Otherwise
					// the temp file stays, and the URL points at it by the user name plus the temp
					// file name.
					if (copyToEdited)
					{
						// Copy to edited
						pathToImage = DataFactory.Instance.CopyToEditedImageStore(temp.FullName, currentUser);
					}
					else
					{
						// Save new path
						pathToImage = System.IO.Path.Combine(currentUser.Name, temp.Name);
					}

					if (copyToEdited)
					{
						DataFactory.DeleteFile(temp, "GetFileInformationForCroppedAndZoomedImage, copyToEdited=true, fileID=" + fileID);
					}

					FileInformation fileInformation = new FileInformation()
					{
						AlbumName = (file.Album != null) ? file.Album.Name : "",
						ID = fileID,
						Title = file.MetaDataDefaultValue,
						AltText = file.AltText,
						OriginalFilename = file.OriginalFilename,
						OriginalFileExtension = file.OriginalFileExtension,
						IsNoneConvertable = file.IsNoneConvertable,
						IsImage = file.IsImage
					};

					UrlBuilder ub = UrlBuilder.Create();
					ub.Filename = pathToImage;
					ub.StorageType = (copyToEdited) ? ImageStorageTypes.Edited : ImageStorageTypes.Temporary; // ShowWizard = Temp (same temp path as when editing cropping and zooming)
					ub.Id = fileID;
					// Unlike GetFileInformation, this URL names a stored filename and storage type
					// and carries the format's type rather than a conversion format ID.
					ub.ConversionFormatType = cFormat.ConversionFormatType;

					if (webSafe)
					{
						ub.ConversionFormatType &= ConversionFormatTypes.WebSafe;
					}
					fileInformation.URL = ub.ToString();

					files.Add(fileInformation);

				}
			}

			// Copies the collected list into the returned array in input order.
			FileInformation[] returnArr = new FileInformation[files.Count];
			for (int j = 0; j < files.Count; j++)
			{
				returnArr[j] = files[j];
			}

			return returnArr;
		}

		/// <summary>
		/// Creates a child album under parentId. The parent must exist in the indexed album tree,
		/// and the user's direct rights on it must contain bit 32.
		/// </summary>
		[WebMethod]
		public AlbumAjaxResponse CreateNewAlbum(string albumName, int parentId)
		{
			Album parentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(parentId);

			if (parentAlbum == null)
			{
				throw new InvalidOperationException("Parent album not found");
			}

			int rights = DataFactory.Instance.GetDirectUserRights(parentId, CurrentUser);
			if ((rights & 32) != 32) //Need album create rights on parent to create new album
			{
				throw new ImageStoreNET.Classes.Handlers.AccessDeniedException("You do not have rights to create albums here.");
			}

			AlbumAjaxResponse response = new AlbumAjaxResponse();
			// The new album inherits metadata, archive-notice days and the size restriction from
			// its parent before it is first saved. newAlbum.Id is read only after UpdateAlbum, for
			// the view-rights copy and the conversion formats.
			Album newAlbum = new Album(albumName, 0);
			newAlbum.ParentAlbumId = parentId;

			newAlbum.MetaData = parentAlbum.MetaData;
			newAlbum.NotifyDaysBeforeArchive = parentAlbum.NotifyDaysBeforeArchive;
			newAlbum.FileSizeRestriction = parentAlbum.FileSizeRestriction;

			DataFactory.Instance.UpdateAlbum(newAlbum);

			ImageVault.Providers.AlbumViewRightsProvider p = new ImageVault.Providers.AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
			p.CopyViewRightsToNewAlbum(newAlbum.ParentAlbumId, newAlbum.Id);

			// Every parent conversion format is marked Selected before the list is applied to the
			// child, so the child gets the parent's full set.
			ConversionFormatList parentConvList = parentAlbum.ConversionFormats;
			foreach (ConversionFormat c in parentConvList)
			{
				c.Selected = true;
			}
			DataFactory.Instance.SetAlbumConversionFormats(newAlbum.Id, parentConvList);

			// Listeners get a Security update for the new album ID only after its rights and
			// formats are in place.
			DataFactory.Instance.NotifyListeners(CachUpdateTypes.Security, newAlbum.Id);

			response.AlbumID = newAlbum.Id;
			response.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumCreated");
			response.ParentID = parentAlbum.Id;

			return response;
		}


		#endregion

		#region | Private Methods |
		/// <summary>
		/// Shared by all the listing web methods. It sorts the list in place, populates categories,
		/// filters by categoryID, pages the result and sets change rights. A negative sortBy means
		/// descending on the sort type given by its absolute value, so -3 sorts by type 3 in
		/// descending order. allImages itself is never filtered, so TotalCount and Categories
		/// describe the whole list while Files holds only the current page.
		/// </summary>
		private ImageListResponse CreateList(DataObjectList allImages, string controlClientID, int albumID, int categoryID, int applicationMode, bool makeDraggable, int listStyle, int sortBy, int hitsPerPage, int currentStep, ImageStoreNET.CMS.Data.User currentUser)
		{

			ImageListResponse response = new ImageListResponse();

			// Null or empty input yields only the no-hits HTML and a zero total. Files, Pagination
			// and ChangeRights keep their default values.
			if (allImages == null || allImages.Count == 0)
			{
				response.HTML = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/NoHits");
				response.TotalCount = 0;
			}
			else
			{
				bool descending = sortBy < 0;
				if (descending) sortBy = Math.Abs(sortBy);
				// A value that matches no case leaves the list in the order the query returned it.
				switch ((FileListSortTypes)sortBy)
				{
					case FileListSortTypes.Default:
					case FileListSortTypes.DefaultMetadata:
						allImages.SortByTitle(descending);
						break;
					case FileListSortTypes.Width:
						allImages.SortByWidth(descending);
						break;
					case FileListSortTypes.Height:
						allImages.SortByHeight(descending);
						break;
					case FileListSortTypes.Format:
						allImages.SortByFormat(descending);
						break;
					case FileListSortTypes.DateAdded:
						if (albumID == -6)//Latest created
						{
							// Latest-created results always pass true here, whatever direction was
							// requested.
							allImages.SortByDateAdded(true);
						}
						else
						{
							allImages.SortByDateAdded(descending);
						}
						break;
					case FileListSortTypes.AddedBy:
						allImages.SortByUsername(descending);
						break;
					case FileListSortTypes.Album:
						allImages.SortByTranslatedAlbumName(descending);
						break;
				}

				// Categories must be populated before GetByCategoryID can filter on them. A
				// categoryID of 0 or less skips the filter.
				DataFactory.Instance.PopulateCategories(allImages);
				DataObjectList filteredResult;
				if (categoryID > 0)
				{
					filteredResult = allImages.GetByCategoryID(categoryID);
				}
				else
				{
					filteredResult = allImages;
				}

				string pagination = "";
				int lastStep = 0;

				// Pagination is built only when hitsPerPage is positive. lastStep is the page
				// count by ceiling division: 25 files at 10 per page first gives 2, then 2*10 < 25
				// raises it to 3.
				if (hitsPerPage > 0)
				{
					lastStep = filteredResult.Count / hitsPerPage;
					if (lastStep * hitsPerPage < filteredResult.Count)
					{
						lastStep++;
					}
					// A currentStep past the end is pulled back to the last page, so step 7 with 3
					// pages becomes step 2.
					if (currentStep >= lastStep)
					{
						currentStep = lastStep - 1;
					}

					pagination = CreatePagination(controlClientID, filteredResult.Count, hitsPerPage, currentStep);
				}

				// Album -6 is cut to numberOfLatestFilesToShow from the start, whatever the
				// paging. Album -8 keeps every item. Every other source with paging takes
				// hitsPerPage items starting at hitsPerPage*currentStep.
				if (albumID == -6)// show only latest created
				{
					filteredResult = filteredResult.SubList(0, numberOfLatestFilesToShow);
				}
				else if (hitsPerPage > 0 && albumID != -8)// take subset
				{
					filteredResult = filteredResult.SubList(hitsPerPage * currentStep, hitsPerPage);
				}

				// Categories and metadata are populated again on the list that is returned, before
				// the light list is built for the current user.
				DataFactory.Instance.PopulateCategories(filteredResult);
				DataFactory.Instance.PopulateMetaData(filteredResult, false);

				response.Files = new DataObjectListLight(filteredResult, currentUser);
				response.Categories = allImages.GetDistinctCategories();

				response.Pagination = pagination;
				response.LastStep = lastStep;
				// Latest (-6) and preselected (-8) results return no category facets and no
				// pagination HTML, while LastStep keeps its computed value.
				if (albumID == -6 || albumID == -8)
				{
					response.Categories = new Category[0];
					response.Pagination = "";
				}
				response.TotalCount = allImages.Count;

				// A real album grants ChangeRights when access flag 4 holds on that album, and the
				// file drawer (-1) always grants it. Search (-7) and latest (-6) results grant it
				// only if every file on the current page has an album with flag 4, so any file
				// without an album denies it. Other pseudo-albums, and the global
				// DisableDragAndDrop switch, deny it.
				if (!DataFactory.Instance.DisableDragAndDrop)
				{
					if (albumID > 0)
					{
						response.ChangeRights = DataFactory.Instance.HasAccess(albumID, (byte)4, CurrentUser);
					}
					else if (albumID == -1)
					{
						response.ChangeRights = true;
					}
					else if (albumID == -6 || albumID == -7)
					{
						response.ChangeRights = true;
						foreach (DataObject file in filteredResult)
						{
							if (file.Album == null || !DataFactory.Instance.HasAccess(file.Album.Id, (byte)4, CurrentUser))
							{
								response.ChangeRights = false;
								break;
							}
						}
					}
					else
					{
						response.ChangeRights = false;
					}
				}
				else
				{
					response.ChangeRights = false;
				}
			}

			response.AlbumID = albumID;
			return response;

		}

		/// <summary>
		/// Returns the HTML-content of current pagination
		/// </summary>
		/// <param name="controlClientID">Client ID used as prefix of the step script function</param>
		/// <param name="totalCount">Total file count in the result</param>
		/// <param name="HitsPerPage">Maximum number of files to show on each step</param>
		/// <param name="currentStep">the index of the current step (first page is zero)</param>
		/// <returns>string containing a html-formated pagination</returns>
		private static string CreatePagination(string controlClientID, int totalCount, int HitsPerPage, int currentStep)
		{
			// maxSteps is how many page links appear on each side of the current page.
			int maxSteps = 4;
			int firstStep = 0;

			StringBuilder sb = new System.Text.StringBuilder();
			// Computes the page count the same way CreateList does. CreateList calls this only
			// when hitsPerPage is positive, so the division is never by zero.
			int lastStep = totalCount / HitsPerPage;
			if (lastStep * HitsPerPage < totalCount)
			{
				lastStep++;
			}

			// When the window starts past the early pages, a link to page 1 (step 0) comes first,
			// and an ellipsis is added only if a step is skipped. currentStep 5 gives firstStep 1,
			// so the links run 1, 2, ... with no gap. currentStep 6 gives firstStep 2 and "1 ...
			// 3".
			if (currentStep > maxSteps)
			{
				sb.AppendFormat("<a href=\"javascript:{0}GoToStep( {1} )\"", controlClientID, 0);
				sb.AppendFormat(">{0}</a> ", 1);

				firstStep = currentStep - maxSteps;
				if (firstStep > 1)
				{
					sb.Append(" ... ");
				}
			}

			int stepToShow = currentStep + maxSteps + 1;
			if (stepToShow > lastStep) stepToShow = lastStep;

			// Each link passes a zero-based step to the client's GoToStep function but shows a
			// one-based label. The current step's link gets class current.
			for (int i = firstStep; i < stepToShow; i++)
			{
				sb.AppendFormat("<a href=\"javascript:{0}GoToStep( {1} )\"", controlClientID, i);

				if (i == currentStep)
					sb.Append(" class=\"current\"");

				sb.AppendFormat(">{0}</a> ", i + 1);
			}

			// When the window ends before the last page, a final link to step lastStep-1 is added,
			// with an ellipsis only if at least one page is hidden. With 20 pages and currentStep
			// 0 the window shows 1 to 5, then " ... 20".
			if (stepToShow < lastStep)
			{
				if (stepToShow + 1 < lastStep)
				{
					sb.Append(" ... ");
				}
				sb.AppendFormat("<a href=\"javascript:{0}GoToStep( {1} )\"", controlClientID, lastStep - 1);
				sb.AppendFormat(">{0}</a> ", lastStep);
			}

			return sb.ToString();
		}

		[WebMethod]
		public ImageListResponse SimpleSearch(string controlClientID, string searchString, int listStyle, int applicationMode2, int hitsPerPage, int currentStep)
		{
			// Runs a free-text query on album 0 with archive option Invalid, then lists the result
			// as pseudo-album -7 with sort 0, no category filter and draggable items.
			DataObjectList allImages = DataFactory.Instance.GetImages(0, ArchiveSearchOptions.Invalid, searchString, null, SearchConditions.None, null, null, null, AddedBySearchOptions.Invalid, true, false, string.Empty, CurrentUser, true);

			return CreateList(allImages, controlClientID, -7, 0, applicationMode2, true, listStyle, 0, hitsPerPage, currentStep, CurrentUser);
		}

		[WebMethod]
		public ImageListResponse ShowAdvancedSearchResult(string controlClientID, object searchConditionDictionary, int listStyle, int applicationMode, int hitsPerPage, int currentStep, int sortByID)
		{
			// DoAdvancedSearch returns null when the input is not a string-keyed dictionary, and
			// CreateList reports that as no hits. Failures are logged and then thrown on to the
			// script caller.
			try
			{
				DataObjectList allImages = DoAdvancedSearch(searchConditionDictionary);

				return CreateList(allImages, controlClientID, -7, 0, applicationMode, true, listStyle, sortByID, hitsPerPage, currentStep, CurrentUser);
			}
			catch (Exception ex)
			{
				_log.Error(ex.Message, ex);
				throw ex;
			}
		}


		[WebMethod]
		public ImageListResponse PreSelectFile(string controlClientID, int[] dataObjectIDs, int listStyle, int applicationMode, bool makeImagesDraggable)
		{
			// Lists the given file IDs as pseudo-album -8 with hitsPerPage 0, so every resolved
			// file is returned without paging. UsedIDs is read from allImages after CreateList, so
			// it contains only resolved IDs, in the order left by CreateList's in-place sort. Null
			// is returned when no IDs are given or none resolve.
			if (dataObjectIDs != null && dataObjectIDs.Length > 0)
			{
				DataObjectList allImages = GetDataObjects(dataObjectIDs);

				if (allImages.Count > 0)
				{
					ImageListResponse response = CreateList(allImages, controlClientID, -8, 0, applicationMode, makeImagesDraggable, listStyle, 0, 0, 0, CurrentUser);

					int[] ids = new int[allImages.Count];
					for (int i = 0; i < allImages.Count; i++)
					{
						ids[i] = allImages[i].Id;
					}
					response.UsedIDs = ids;
					return response;
				}
			}
			return null;
		}

		#region SaveFileProperties called from Wiztools.js
		/// <summary>
		/// Returns true only when every file already has a non-empty value for the metadata ID. An
		/// empty files list returns true.
		/// </summary>
		private bool IsMetadataAlreadySet(int metadataId, DataObjectList files)
		{
			foreach (DataObject file in files)
			{
				ImageStoreNET.Classes.Data.MetaData md = file.MetaData.GetMetaDataByMetaDataId(metadataId);
				if (md == null || string.IsNullOrEmpty(md.Value))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Keeps CategoryMatch entries unique by ID. Null entries, non-positive IDs and repeated
		/// IDs are ignored, so the first entry for an ID wins.
		/// </summary>
		private class CategoryMatchList : CollectionBase
		{
			Hashtable idHash = new Hashtable();
			
			public void Add(CategoryMatch cm)
			{
				if(cm != null && cm.ID > 0 && !idHash.Contains(cm.ID) )
				{
				    idHash.Add(cm.ID, cm);
                    List.Add(cm);
				}
			}
		}

		/// <summary>
		/// The parsed form of an "id:state" string, where state is the numeric State value in
		/// declaration order: 0 Leave, 1 Checked, 2 Unchecked. SaveFileProperties adds Checked
		/// categories, removes Unchecked ones and leaves the rest alone.
		/// </summary>
		class CategoryMatch
		{
			public enum State
			{
				Leave,
				Checked,
				Unchecked
			}

			int _iD;
			State _stateOption;

			public int ID
			{
				get { return _iD; }
			}

			public State StateOption
			{
				get { return _stateOption; }
			}

			private CategoryMatch(int id, State state)
			{
				_iD = id;
				_stateOption = state;
			}	

			/// <summary>
			/// Returns null unless the text splits on ':' into exactly two parts, the trimmed first
			/// part is a positive ID, and the trimmed second part is a defined State. " 12 : 1 "
			/// gives ID 12 with Checked, while "12:5" and "12:1:0" give null.
			/// </summary>
			public static CategoryMatch Parse(string stringToParse)
			{
				if (stringToParse != null && stringToParse.IndexOf(":") > -1)
				{

					string[] split = stringToParse.Split(new char[] { ':' });

					if (split != null && split.Length == 2)
					{
						string internalValue = split[0];
						if (internalValue != null)
						{
							internalValue = internalValue.Trim();
							if (internalValue.Length > 0)
							{
								int id = StringUtil.ToInt(internalValue);
								if (id > 0)
								{
									internalValue = split[1];
									if (internalValue != null)
									{
										internalValue = internalValue.Trim();
										if (internalValue.Length > 0)
										{
											State state = (State)StringUtil.ToInt(internalValue);
											if (Enum.IsDefined(typeof(State), state))
											{
												return new CategoryMatch(id, state);
											}
										}
									}
								}
							}
						}
					}
				}
				return null;
			}
		}

		[WebMethod]
		public SaveFilePropertiesAjaxResponse SaveFileProperties(int[] fileIDs, int albumId, string[] metadatas, string[] categories)
		{
			// Applies one set of metadata values and category changes to every file in fileIDs,
			// and moves the files to albumId when it is positive. The size limit, mandatory
			// metadata and mandatory categories are all checked while objectsToUpdate is being
			// built, so an exception there is thrown before any update call.
			SaveFilePropertiesAjaxResponse response = new SaveFilePropertiesAjaxResponse();
			DataObjectList images = GetDataObjects(fileIDs);
			// Metadata is loaded onto the fetched files so their current values can be merged and
			// checked.
			DataFactory.Instance.PopulateMetaData(images, true);

			MetaDataList typedMetadata = new MetaDataList();
			foreach (string metadata in metadatas)
			{
				if (metadata != null)
				{
					// Entries are either "id\tvalue" or "id\tvalue\tculture". Two-part entries are
					// padded with an empty culture so that both forms reach the three-part branch
					// below.
					string[] parts = metadata.Split(new char[] { '\t' });
					if (parts.Length == 2)
					{

						parts = new string[] { parts[0], parts[1], "" };
					}
					else
					{
						if (parts.Length > 3)
						{
							for (int i = 2; i < parts.Length - 1; i++)
							{
								parts[1] = parts[1] + parts[i];
							}
							parts[2] = parts[parts.Length - 1];
						}
					}

					if (parts.Length == 3)
					{
						// IDs must parse to a positive number. A repeated ID updates the entry
						// already collected. For a Date type the later entry is skipped, so the
						// first date value wins. For any other type the entry is removed and
						// re-added with the new culture value merged in, so several cultures for
						// one ID accumulate.
						int numericMetadataId = StringUtil.ToInt(parts[0]);
						if (numericMetadataId > 0)
						{
							string val = parts[1];
							val = val.Trim();

							MetaData matchingMetaData;
							if (typedMetadata.Contains(numericMetadataId))
							{
								matchingMetaData = typedMetadata.GetMetaDataByMetaDataId(numericMetadataId);

								if (matchingMetaData.MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
								{
									continue;
								}
								else
								{
									typedMetadata.RemoveByMetaDataId(numericMetadataId);
								}
							}
							else
							{
								matchingMetaData = new MetaData();
							}
							matchingMetaData.MetaDataId = numericMetadataId;

							// An empty culture stores the value under the null key, which the rest
							// of the method treats as the default value.
							if (String.IsNullOrEmpty(parts[2]))
							{
								matchingMetaData[null] = val;
							}
							else
							{
								matchingMetaData[parts[2]] = val;
							}

							typedMetadata.Add(matchingMetaData);
						}
					}
				}
			}

			//If the metadata is culture specific, but the user has only entered value to one of the cultures -
			//Set the value to default too in order to avoid to get error wiz desktop
			List<string> languages = new List<string>();
			foreach (System.Globalization.CultureInfo language in DataFactory.Instance.IConfig.GetLanguages())
			{
				languages.Add(language.Name);
			}

			// This applies only to non-date entries whose default is empty and which not every
			// file already has. The first configured language that has a value, in GetLanguages
			// order, is copied into the default.
			for (int i = 0; i < typedMetadata.Count; i++)
			{
				MetaData metaData = typedMetadata[i];
				if (metaData.MetaDataType.ValueType != MetaDataTypeValueTypes.Date && String.IsNullOrEmpty(metaData[null]) && !IsMetadataAlreadySet(metaData.MetaDataId, images))
				{
					foreach (string language in languages)
					{
						if (!String.IsNullOrEmpty(metaData[language]))
						{
							metaData[null] = metaData[language];
							break;
						}
					}
				}
			}

			// Malformed category strings are dropped because Parse returns null, and duplicates
			// are dropped by CategoryMatchList.Add.
			CategoryMatchList matches = new CategoryMatchList();
			foreach (string part in categories)
			{
				matches.Add(CategoryMatch.Parse(part));
			}

			MetaDataList mustBeEnteredMetaDatas = new MetaDataList();

			// Only a positive albumId triggers these checks. PreviousAlbumIDs then collects the
			// target and its ancestors when the size check runs, plus each distinct album other
			// than the target that the files now belong to.
			if (albumId > 0)
			{
				response.PreviousAlbumIDs = new List<int>();
				Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

				#region Size restriction check
				// totalFileSize sums the physical sizes of all selected files.
				long totalFileSize = 0;
				foreach (DataObject file in images)
				{
					totalFileSize += file.PhysicalFileSize;

					if (_log.IsDebugEnabled)
					{
						_log.Debug("totalFileSize = " + totalFileSize + ", file.PhysicalFileSize = " + file.PhysicalFileSize + ", file.Id = " + file.Id);
					}
				}

				if (_log.IsDebugEnabled)
				{
					_log.Debug("DataFactory.Instance.EnableAlbumSizeRestriction = " + DataFactory.Instance.EnableAlbumSizeRestriction);
				}

				if (DataFactory.Instance.EnableAlbumSizeRestriction)
				{
					long sizeRestriction = 0;
					Album tempAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

					long totalAlbumSize = album.TotalPhysicalSize;

					if (_log.IsDebugEnabled)
					{
						_log.Debug("sizeRestriction=" + sizeRestriction + ", tempAlbum.Id=" + tempAlbum.Id + ", totalAlbumSize=" + totalAlbumSize + ", tempAlbum.FileSizeRestriction=" + tempAlbum.FileSizeRestriction);
					}

					// Walks from the target album up to, but not including, the root, and keeps
					// the smallest non-zero restriction found together with that album's total
					// size. With limits 0 on the target, 500 on its parent and 200 on the
					// grandparent, the grandparent's 200 and its total size are used.
					while (tempAlbum.Id != DataFactory.Instance.RootAlbum.Id)
					{
						if (tempAlbum.FileSizeRestriction != 0)
						{
							if (tempAlbum.FileSizeRestriction < sizeRestriction || sizeRestriction == 0)
							{
								sizeRestriction = tempAlbum.FileSizeRestriction;
								totalAlbumSize = tempAlbum.TotalPhysicalSize;
							}
						}
						response.PreviousAlbumIDs.Add(tempAlbum.Id);
						tempAlbum = tempAlbum.ParentAlbum;

						if (_log.IsDebugEnabled)
						{
							_log.Debug("sizeRestriction=" + sizeRestriction + ", tempAlbum.Id=" + tempAlbum.Id + ", totalAlbumSize=" + totalAlbumSize + ", tempAlbum.FileSizeRestriction=" + tempAlbum.FileSizeRestriction);
						}
					}

					if (_log.IsDebugEnabled)
					{
						_log.Debug("sizeRestriction=" + sizeRestriction + ", totalFileSize+totalAlbumSize=" + (totalFileSize + totalAlbumSize));
					}

					// The save fails when the selected files plus that album's current total
					// exceed the limit. A sizeRestriction of 0 means no limit was found on the
					// path.
					if (sizeRestriction != 0 && totalFileSize + totalAlbumSize > sizeRestriction)
					{
						throw new Exception(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Wizard/SizeRestrictionError"));
					}
				}
				#endregion
				// Mandatory metadata are taken from the target album's definitions when flagged
				// MustBeEntered or AlbumMustBeEntered. Without a target album none are checked.
				foreach (ImageStoreNET.Classes.Data.MetaData md in album.MetaData)
				{
					if (md.MustBeEntered || md.AlbumMustBeEntered)
					{
						mustBeEnteredMetaDatas.Add(md);
					}
				}

				Hashtable addedAlbums = new Hashtable();
				foreach (DataObject file in images)
				{
					if (file.AlbumId != albumId && !addedAlbums.Contains(file.AlbumId))
					{
						response.PreviousAlbumIDs.Add(file.AlbumId);
						addedAlbums.Add(file.AlbumId, null);
					}
				}
			}

			DataObjectList objectsToUpdate = new DataObjectList();

			for (int i = 0; i < images.Count; i++)
			{
				DataObject image = images[i];
				// A new DataObject with the same ID carries only the merged metadata and
				// categories into the update loop.
				DataObject objectToUpdate = new DataObject(image.Id);

				objectsToUpdate.Add(objectToUpdate);

				MetaDataList metadata = image.MetaData;

				// Each submitted entry is cloned for each file, with its default and every
				// configured language copied across. Languages without a submitted value are set
				// to an empty string, which replaces the file's own value for that language once
				// the old entry is removed.
				foreach (MetaData typedMeta in typedMetadata)
				{
					MetaData md = typedMeta.Clone();
					List<System.Globalization.CultureInfo> cultures = DataFactory.Instance.IConfig.GetLanguages();

					md[null] = typedMeta[null];

					foreach (System.Globalization.CultureInfo language in cultures)
					{
						if (!String.IsNullOrEmpty(typedMeta[language.Name]))
						{
							md[language.Name] = typedMeta[language.Name];
						}
						else
						{
							md[language.Name] = "";
						}
					}

					// When several files are saved and the submitted default is null, each file
					// keeps its own existing default value. A single file receives the null.
					if (images.Count > 1 && md[null] == null)
					{
						#region | Use the file's own metadata value rather than the default value |
						ImageStoreNET.Classes.Data.MetaData file = image.MetaData.GetMetaDataByMetaDataId(md.MetaDataId);
						string replacementValue = (file != null) ? file[null] : null;

						md[null] = replacementValue;
						#endregion
					}

					// The file's old entry for this ID is removed so that the merged entry
					// replaces it.
					if (image.MetaData.Contains(md.MetaDataId))
					{
						image.MetaData.RemoveByMetaDataId(md.MetaDataId);
					}

					metadata.Add(md);
				}
				foreach (MetaData m in image.MetaData)
				{
					if (!metadata.Contains(m.MetaDataId))
					{
						metadata.Add(m);
					}
				}

				// After merging, every mandatory metadata must have a non-blank Value. Otherwise
				// the whole save stops with a message naming the first missing field.
				foreach (MetaData mandatoryMetaData in mustBeEnteredMetaDatas)
				{
					MetaData currentMD = metadata.GetMetaDataByMetaDataId(mandatoryMetaData.MetaDataId);

					if (currentMD == null || currentMD.Value == null || currentMD.Value.Trim().Length == 0)
					{
						string msg = TranslateClass.Translate("/ImageStoreEPi/AjaxImageService/MissingMetadata");
						msg = msg.Replace("$METADATA$", mandatoryMetaData.TranslatedName);
						throw new Exception(msg);
					}
				}

				objectToUpdate.MetaData = metadata;

				// Checked matches add categories the file lacks, and Unchecked matches remove
				// categories it has; Leave matches change nothing.
				CategoryList currentCategories = image.Categories;

				foreach (CategoryMatch categoryMatch in matches)
				{
					if (categoryMatch.StateOption == CategoryMatch.State.Checked)
					{
						if (!currentCategories.Contains(categoryMatch.ID))
						{
							currentCategories.Add(new Category("", categoryMatch.ID));
						}
					}
					else if (categoryMatch.StateOption == CategoryMatch.State.Unchecked)
					{
						if (currentCategories.Contains(categoryMatch.ID))
						{
							currentCategories.Remove(categoryMatch.ID);
						}
					}
				}

				// Don't allow no category is mandatory but none is selected...
				if (currentCategories.Count == 0 && !DataFactory.MandatoryCategoriesDisabled)
				{
					throw new Exception(TranslateClass.Translate("/ImageStoreEPi/AjaxImageService/MissigCategories"));
				}

				objectToUpdate.Categories = currentCategories;
			}

			// Writes happen only after every file has passed validation. With a target album, one
			// UpdateImage call sets album, metadata and categories. Without one, metadata and
			// categories are updated separately and listeners are notified for each file.
			foreach (DataObject objectToUpdate in objectsToUpdate)
			{
				if (albumId > 0)
				{
					DataFactory.Instance.UpdateImage(objectToUpdate.Id, albumId, objectToUpdate.MetaData, objectToUpdate.Categories);
				}
				else
				{
					DataFactory.Instance.UpdateImageMetadata(objectToUpdate.Id, objectToUpdate.MetaData);
					DataFactory.Instance.UpdateImageCategories(objectToUpdate.Id, objectToUpdate.Categories);
					DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, objectToUpdate.Id);
				}
			}
			// UsedIDs echoes the requested IDs, including any that did not resolve to a file.
			response.UsedIDs = fileIDs;
			return response;
		}
		#endregion

		/// <summary>
		/// Delete Images
		/// </summary>
		/// <param name="fileIDs"></param>
		[WebMethod]
		public AjaxResponse DeleteDataObjects(int[] fileIDs)
		{
			// Name stays null on a normal delete. It is set to "confirm" when some files are in
			// use and the client must confirm a forced delete.
			AjaxResponse response = new AjaxResponse();
			response.Name = null;

			// Access is granted to members of the admin groups, or when HasAccess with flag 32
			// returns true for the given IDs.
			bool hasAccess = DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.AdminGroups) || DataFactory.Instance.HasAccess(fileIDs, (byte)32, CurrentUser);
			if (hasAccess && DataFactory.Instance.AllowForcedDeletion)
			{
				UsedImageList tempImagesToRemove = new UsedImageList();
				UsedImageList imagesToRemove = new UsedImageList();

				ImageStoreNET.Services.UsedImagesProvider usedImagesProvider = new ImageStoreNET.Services.UsedImagesProvider();
				// The usage entries of each file in use are gathered into imagesToRemove.
				// TryRemoveUsedImagesInfo runs after each such file on the accumulated list.
				// tempImagesToRemove is cleared so that the next file's usage starts from an empty
				// list.
				foreach (int id in fileIDs)
				{
					if (usedImagesProvider.IsImageInUse(id))
					{
						usedImagesProvider.GetUsageOfImage(id, tempImagesToRemove);

						foreach (UsedImage image in tempImagesToRemove)
						{
							imagesToRemove.Add(image);
						}

						tempImagesToRemove.Clear();
						usedImagesProvider.TryRemoveUsedImagesInfo(imagesToRemove);
					}
				}
				
				// If any usage remains, nothing is deleted. Instead the response HTML lists each
				// distinct page that uses the files, between two translated texts.
				if (imagesToRemove.Count > 0)
				{
					imagesToRemove = imagesToRemove.GetDistinctPages();

					response.HTML = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart1") + "\n\n";

					foreach (UsedImage i in imagesToRemove)
					{
						response.HTML += DataFactory.Instance.IPage.GetParsedUsageInfo(i, false);
					}

					response.HTML += "\n" + TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/ConfirmForcedDeletePart2");

					response.Name = "confirm";

					return response;
				}
				else
				{
					// When no usage was found, files are deleted in order and each success
					// notifies listeners. The first failure throws, so files deleted before it
					// stay deleted.
					bool success = true;
					foreach (int id in fileIDs)
					{
						if (!DataFactory.Instance.DeleteDataObject(id, CurrentUser))
						{
							success = false;
						}
						else
						{
							DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, id);
						}

						if (!success)
						{
							throw new Exception(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteImageError"));
						}
					}
					return response;
				}
			}
			else
			{
				// Without access, or with forced deletion disabled, files go straight to
				// DeleteDataObject with CurrentUser and no usage lookup. The same rule of stopping
				// at the first failure applies.
				bool success = true;
				foreach (int id in fileIDs)
				{
					if (!DataFactory.Instance.DeleteDataObject(id, CurrentUser))
					{
						success = false;
					}
					else
					{
						DataFactory.Instance.NotifyListeners(CachUpdateTypes.File, id);
					}

					if (!success)
					{
						throw new Exception(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteImageError"));
					}
				}
				return response;
			}
		}

		/// <summary>
		/// Use if you want to force a delete, even if the file is in use 
		/// </summary>
		/// <param name="fileIDs"></param>
		[WebMethod]
		public AjaxResponse ForceDeleteDataObjects(int[] fileIDs)
		{
			// Requires the same admin-or-flag-32 access as DeleteDataObjects, plus forced deletion
			// enabled, and otherwise throws. Each ID is loaded and passed to
			// ForceDeleteDataObject.
			AjaxResponse response = new AjaxResponse();

			bool hasAccess = DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.AdminGroups) || DataFactory.Instance.HasAccess(fileIDs, (byte)32, CurrentUser);
			if (hasAccess && DataFactory.Instance.AllowForcedDeletion)
			{
				foreach (int imgID in fileIDs)
				{
					DataObject image;
					DataFactory.Instance.GetDataObject(imgID, out image);

					DataFactory.Instance.ForceDeleteDataObject(image);
				}
			}
			else
			{
				throw new Exception("Insufficient access rights");
			}

			return response;
		}

		#endregion

		#region | Static Methods |
		/// <summary>
		/// Translation without a fallback, used by GetImageCategories.
		/// </summary>
		private static string EPiTranslate(string that)
		{
			return TranslateClass.Translate(that);
		}

		#endregion

		#region | Private Methods |
		/// <summary>
		/// Returns an HTML fragment with the file's translated category names, each HTML-encoded,
		/// in list order. When the list is empty it returns an italic, encoded "no categories" text
		/// instead.
		/// </summary>
		private string GetImageCategories(DataObject image)
		{
			CategoryList categories = image.Categories;

			//	If not categories then return message.
			if (categories.Count == 0)
			{
				return "<i>(" + Server.HtmlEncode(EPiTranslate("/ImageStoreEPi/EditImageStore/ShowImage/NoCategories")) + ")</i>";
			}

			//	Else run through the categories
			//	and return the translated category name.

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < categories.Count; i++)
			{
				sb.Append(Server.HtmlEncode(categories[i].TranslatedName));

				//	Add a comma if it's not the last category.
				if (i + 1 < categories.Count)
				{
					sb.Append(", ");
				}
			}

			return sb.ToString();
		}
		#endregion

		#region | Static Methods |

		/// <summary>
		/// Returns a DataObject with the given id.
		/// 
		/// </summary>
		/// 
		/// **	Will check if it can find a DataObject in the Cache (will have no album and 
		///		no metadata).
		///	**	If not it will fetch a new one from the database.
		/// <param name="dataObjectID"></param>
		/// <returns></returns>
		internal static DataObject GetDataObject(int dataObjectID)
		{
			// An object from a cached frame is preferred. When the frame is missing or gives no
			// object, the data factory lookup fills file, and its out value is returned as is.
			DataObject file = null;
			ImageStoreNET.Classes.Handlers.ImageHandler.CacheFrame frame = (ImageStoreNET.Classes.Handlers.ImageHandler.CacheFrame)CacheUtil.Current["ImageVaultFileCacheKey_" + dataObjectID];
			if (frame != null)
			{
				file = frame.GetAnyDataObject();
			}

			if (file == null)
			{
				DataFactory.Instance.GetDataObject(dataObjectID, out file);
			}

			return file;
		}

		/// <summary>
		/// Calls the method 'GetDataObject' for each file id given.
		///		This is one to utilize caching, to make it faster.
		/// </summary>
		/// <param name="dataObjectIDs"></param>
		/// <returns></returns>
		internal static DataObjectList GetDataObjects(int[] dataObjectIDs)
		{
			// IDs that resolve to null are skipped, so the result can be shorter than the input.
			// Order follows the input, and a repeated ID yields a repeated entry.
			DataObjectList objects = new DataObjectList();
			DataObject file;

			foreach (int id in dataObjectIDs)
			{
				file = GetDataObject(id);
				if (file != null)
				{
					objects.Add(file);
				}
			}

			return objects;
		}


		/// <summary>
		/// Prefixes the key with the link-properties translation path and passes the English
		/// fallback through.
		/// </summary>
		private static string LinkPropertiesTranslate(string that, string fallback)
		{
			return TranslateClass.Translate("/ImageStoreEPi/Application/SelectLinkProperties/" + that, fallback);
		}
		#endregion

		#region | Methods handling advanced search |


		/// <summary>
		/// Reads a string-keyed criteria dictionary, with keys lower-cased before matching, into
		/// search parameters and runs one GetImages query. It then filters the result by IPTC
		/// values in memory. Unknown keys are ignored, and any argument that is not a
		/// Dictionary&lt;string, object&gt; returns null.
		/// </summary>
		public DataObjectList DoAdvancedSearch(object searchConditionDictionary)
		{
			if (searchConditionDictionary is Dictionary<string, object>)
			{
				int album = 0;
				ArchiveSearchOptions archiveSearchOption = ArchiveSearchOptions.NotArchived; // By default only show not archieved searches
				string setSearchString = "";
				CategoryList categoryList = new CategoryList();
				SearchConditions categoryCondition = SearchConditions.Or;
				MetaDataList metaDataList = new MetaDataList();
				string addedBy = "";
				AddedBySearchOptions addedByOption = AddedBySearchOptions.MatchEachWord;
				IptcKeyList iptcList = new IptcKeyList();
				bool iptcConditionsSetting = false;

				foreach (KeyValuePair<string, object> row in (Dictionary<string, object>)searchConditionDictionary)
				{
					if (row.Key != null)
					{
						switch (row.Key.ToLower())
						{
							#region Metadata
							// The "meta" key maps metadata IDs to values, and each value is set on
							// a Clone of the global definition. For date types a key ending in
							// ".5" marks the upper bound: "14.5" gives ID 14 LesserOrEqual, while
							// a plain "14" gives GreaterOrEqual.
							case "meta":
								Dictionary<string, object> dict = row.Value as Dictionary<string, object>;
								if (dict != null)
								{
									foreach (KeyValuePair<string, object> meta in dict)
									{
										int metaID = 0;
										bool condition5 = false;
										if (meta.Key.EndsWith(".5"))
										{
											metaID = StringUtil.ToInt(meta.Key.Substring(0, meta.Key.IndexOf(".")));
											condition5 = true;
										}
										else
										{
											metaID = StringUtil.ToInt(meta.Key);
										}
										if (metaID > 0)
										{
											if (meta.Value != null)
											{
												string value = meta.Value.ToString();
												if (value != null && value.Length > 0)
												{
													MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metaID);
                                                    
													if (md != null)
													{
                                                        md = md.Clone();
														md[null] = value;

														if (md.MetaDataType.ValueType == MetaDataTypeValueTypes.Date)
														{
															// A date that still equals the translated format
															// placeholder (by default "YYYY-MM-DD") counts as
															// empty and is skipped.
															if (md.Value == DataFactory.Instance.IConfig.Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormat", "YYYY-MM-DD"))
															{
																continue;
															}
															if (condition5)
															{
																md.SearchCondition = SearchConditions.LesserOrEqual;
															}
															else
															{
																md.SearchCondition = SearchConditions.GreaterOrEqual;
															}
														
														}
														metaDataList.Add(md);
													}
												}
											}
										}
									}
								}
								continue;
							#endregion Metadata
							case "album":
								// Unparsable album text leaves album at 0, because TryParse writes
								// 0 on failure.
								int.TryParse(row.Value + "", out album);
								continue;
							case "archivesearchoption":

								archiveSearchOption = (ArchiveSearchOptions)StringUtil.ToInt(row.Value + "", 0);
								continue;
							case "searchstring":
								setSearchString = row.Value + "";
								continue;
							case "categories":
								#region Categories
								// Category IDs come from the dictionary keys. Values are ignored,
								// and non-positive IDs are skipped.
								Dictionary<string, object> dictCat = row.Value as Dictionary<string, object>;
								if (dictCat != null)
								{
									foreach (KeyValuePair<string, object> categoryPair in dictCat)
									{
										int categoryID = StringUtil.ToInt(categoryPair.Key);
										if (categoryID > 0)
										{
											Category category = new Category("", categoryID);
											categoryList.Add(category);
										}
									}
								}
								#endregion
								continue;
							case "categorycondition":
								#region categoryCondition										
								// Only "or" and "and", in any case, change the condition; a null
								// or any other value keeps the default Or.
								if (row.Value == null)
								{
									continue;
								}
								else
								{
									switch (row.Value.ToString().ToLower())
									{
										case "or":
											categoryCondition = SearchConditions.Or;
											continue;
										case "and":
											categoryCondition = SearchConditions.And;
											continue;
										default:
											continue;
									}
								}
							#endregion
							case "addedby":

								if (row.Value == null)
								{
									continue;
								}
								addedBy = row.Value.ToString();
								continue;
							case "addedbyoption":
								if (row.Value == null)
								{
									continue;
								}
								addedByOption = (AddedBySearchOptions)StringUtil.ToInt(row.Value.ToString(), 1);
								continue;
							case "iptc":
								#region Iptc
								// IPTC key IDs map to search text. Only positive IDs with
								// non-empty text are kept.
								Dictionary<string, object> dictIptc = row.Value as Dictionary<string, object>;

								if (dictIptc != null)
								{
									foreach (KeyValuePair<string, object> iptcPair in dictIptc)
									{
										int iptcID = StringUtil.ToInt(iptcPair.Key);

										if (iptcID > 0 && iptcPair.Value != null)
										{
											string iptcValue = iptcPair.Value.ToString();
											if (iptcValue != null && iptcValue.Length > 0)
											{
												IptcKey iptc = new IptcKey();
												iptc.ID = iptcID;
												iptc.SearchValue = iptcValue;
												iptcList.Add(iptc);
											}
										}
									}
								}
								continue;
							#endregion

							#region iptcConditions
							case "iptcconditions":
								if (row.Value != null)
								{
									// The flag is set only when the value converts to 1; any other
									// non-null value clears it.
									iptcConditionsSetting = StringUtil.ToInt(row.Value.ToString(), 0) == 1;
								}
								continue;
							#endregion


						}
					}
				}

				// An empty addedBy becomes null before the query.
				if (addedBy != null && addedBy.Length == 0)
				{
					addedBy = null;
				}

				DataObjectList result = DataFactory.Instance.GetImages(album, archiveSearchOption, setSearchString, categoryList, categoryCondition, metaDataList, null, addedBy, addedByOption, true, false, string.Empty, CurrentUser, true);

				
				// Matching is a case-insensitive substring test on each file's IPTC value. When
				// returnOnAnyMatch is true, a file is kept only if every key matches; when false,
				// one matching key is enough. For keys A="sun" and B="sea", a file with only
				// A="Sunset" is dropped in the first mode and kept in the second.
				if (iptcList != null && iptcList.Count > 0)
				{
					DataObjectList trimmedResult = new DataObjectList();

					bool returnOnAnyMatch = iptcConditionsSetting;

					if (returnOnAnyMatch)
					{
						foreach (DataObject dataObject in result)
						{
							bool addImage = true;
							foreach (IptcKey iptc in iptcList)
							{

								IptcValue currentValue = dataObject.IptcData.GetByKeyId(iptc.ID);
								if (currentValue == null || currentValue.Value.ToLower().IndexOf(iptc.SearchValue.ToLower()) == -1)
								{
									addImage = false;
									break;
								}
							}
							if (addImage)
							{
								trimmedResult.Add(dataObject);
							}
						}
					}
					else
					{
						foreach (DataObject dataObject in result)
						{
							foreach (IptcKey iptc in iptcList)
							{

								IptcValue currentValue = dataObject.IptcData.GetByKeyId(iptc.ID);
								if (currentValue != null)
								{
									if (currentValue.Value.ToLower().IndexOf(iptc.SearchValue.ToLower()) > -1)
									{
										trimmedResult.Add(dataObject);
										break;
									}
								}
							}
						}
					}

					result = trimmedResult;
				}
				return result;
			}
			return null;
		}
		#endregion
	}
}
