using System;
using System.Linq;
using EPiServer.Web.Hosting.Versioning;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer.Caching;
using System.IO;
using Se.AlteTec;
using ImageStoreNET.Classes.Handlers;
using EPiServer.Core;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// Class that represents a file in ImageVault
    /// </summary>
    public class IVFileData : IFileHandler
	{
		/// <summary>
		/// Most properties read from this object on first access and cache the value, so later
		/// changes to it are not seen.
		/// </summary>
		DataObject _dataObject;
        private Int32 _id;
		private String _filename;
		private String _colorDepth;
		private String _colorSpace;
		private String _extension;
		private String _metaDataDefaultValue;
		private String _altText;
		private Int32 _albumId;
		private IVAlbumData _album;
		private String _albumName;
		private String _linkURL;
        private User _user;
		private IVCategoryCollection _categories;
		private IVMetaDataCollection _metaDataCollection;
		private IVConversionFormatCollection _conversionFormatCollection;
        private IVUrlBuilder _ub = new IVUrlBuilder();
		
		/// <summary>
		/// The id of the file.
		/// </summary>
		public Int32 Id
		{
            get
			{
				// Zero is taken to mean "not loaded", so an id of 0 is read from the data object
				// on every call.
				if (_id == 0)
				{
					_id = _dataObject.Id;
				}
				return _id;
			}
		}

        /// <summary>
		/// The file name (Name is the same as Title)
		/// </summary>
		public String FileName
		{
			get 
			{
				// Null is taken to mean "not loaded", so a null file name is read again on every
				// call.
				if (_filename == null) 
				{
					_filename = _dataObject.OriginalFilename;
				}
				return _filename; 
			}
		}

        /// <summary>
		/// If the file is an image.
		/// </summary>
		public Boolean IsImage
		{
			get { return _dataObject.IsImage; }
		}
		
		/// <summary>
		/// The width of the image.
		/// </summary>
		public Int32 Width
		{
			get { return _dataObject.Width; }
		}

		/// <summary>
		/// The height of the image.
		/// </summary>
		public Int32 Height
		{
			get { return _dataObject.Height; }
		}

		/// <summary>
		/// The colordeph in dpi.
		/// </summary>
		public String ColorDepth
		{
			get 
			{
				if (_colorDepth == null) 
				{
					_colorDepth = _dataObject.FormatInfo.Depth;
				}
				return _colorDepth; 
			}
		}
		
		///<summary>
		///The file resolution
		///</summary>
		public Int32 Resolution
		{
			get { return _dataObject.FormatInfo.Resolution; }
		}
		
		/// <summary>
		/// The colorspace - only exist for images.
		/// </summary>
		public String ColorSpace
		{
			get 
			{
				if (_colorSpace == null)
				{
					_colorSpace = _dataObject.FormatInfo.ColorSpace;
				}
				return _colorSpace; 
			}
		}

        /// <summary>
        /// The fileextension.
        /// </summary>
		public String Extension
		{
			get 
			{
				if (_extension == null)
				{
					_extension = _dataObject.FormatInfo.Extension;
				}
				return _extension; 
			}
		}
		
		/// <summary>
		/// The filesize in bytes.
		/// </summary>
		public Int64 FileSize
		{
			get { return _dataObject.FormatInfo.FileSize; }
		}

		/// <summary>
		/// Gets the title from metadata
		/// </summary>
		public String Title
		{
			get 
			{ 
				if (_metaDataDefaultValue == null)
				{
					_metaDataDefaultValue = _dataObject.MetaDataDefaultValue;
				}
				return _metaDataDefaultValue; 
			}
		} 	
        
        /// <summary>
		/// The alt text of the file.
		/// This is actually the AltText field of the file. i.e. not from metadata.
		/// </summary>
		public String AltText
		{
			get 
			{ 
				if (_altText == null)
				{
					_altText = _dataObject.AltText;
				}
				return _altText; 
			}
		}
        
        ///<summary>
        ///The album id.
        ///</summary>
		public Int32 AlbumId
		{
			get 
			{
				// As with Id, an album id of 0 is read again on every call.
				if (_albumId ==  0)
				{
					_albumId = _dataObject.AlbumId;
				}
				return _albumId; 
			}
		}
		
		///<summary>
		///The album in which the file is stored.
		///</summary>
		public IVAlbumData Album
		{
			get 
			{
				if (_album == null)
				{
					_album = new IVAlbumData(_dataObject.Album);
				}
				return _album; 
			}
		}
        /// <summary>
        /// The album name
        /// </summary>
		public String AlbumName
		{
			get
			{
				if (_albumName == null)
				{
					_albumName = _dataObject.TranslatedAlbumName;
				}
				return _albumName; 
			}
		}

        /// <summary>
		/// The url to community pages.
		/// </summary>
		public String LinkURL
		{
			get 
			{
				if (_linkURL == null)
				{
                    // The link is built from Id and cached after the first call.
                    _ub.Id = this.Id;
                    _linkURL = _ub.ToString();
				}
				return _linkURL; 
			}
		}

		/// <summary>
		/// Gets the user information of the file
		/// </summary>
		public User CreatedBy
		{
			get 
			{
                if (_user == null) {
                    _user = DataFactory.Instance.ISecurity.GetUser(_dataObject.UserName);
                }
				return _user;
			}
		}

        /// <summary>
        /// The categories of the file.
        /// </summary>
		public IVCategoryCollection Categories
		{
			get 
			{
				if (_categories == null) 
				{
					_categories = new IVCategoryCollection(_dataObject.Categories);
				}
				return _categories; 
			}
            set
            {
                // Only the collection cached by this instance is replaced.
                _categories = value;
            }
		}

        /// <summary>
        /// The metadata of the file.
        /// </summary>
		public IVMetaDataCollection MetaData
		{
			get 
			{
				if (_metaDataCollection == null)
				{
					_metaDataCollection = new IVMetaDataCollection(_dataObject.MetaData);
				}
				return _metaDataCollection; 
			}
		}

        /// <summary>
        /// The conversionformats of the file. Empty if the file is not an image.
        /// </summary>
		public IVConversionFormatCollection ConversionFormats
		{
			get 
			{
				if (_conversionFormatCollection == null)
				{
					// A non-image gets an empty collection without a call to DataFactory. Images
					// get the formats of their album.
					if (IsImage)
					{
						ConversionFormatList li = new ConversionFormatList();
						DataFactory.Instance.GetConversionFormats(li, this.AlbumId);
						_conversionFormatCollection = new IVConversionFormatCollection(li, this.Id);
					}
					else
					{
						_conversionFormatCollection = new IVConversionFormatCollection();
					}
				}
				return _conversionFormatCollection; 
			}
		}

        public DateTime Created {
			get { return _dataObject.DateAdded; }
		}

		public Boolean IsArchived {
			get { return _dataObject.IsArchived; }
		}

		/// <summary>
		/// Name is the metadata title, not the file name.
		/// </summary>
		public string Name {
			get { return Title; }
		}

		public DateTime Changed {
			get {
                // Without history this falls back to Created. Otherwise it returns the latest
                // DateChanged, and any exception while reading it also falls back to Created.
                if (_dataObject.History == null || _dataObject.History.Count == 0) {
                    return Created;
                } else {
                    try {
                        return _dataObject.History.Cast<DataObjectHistory>().ToList().OrderByDescending(x => x.DateChanged.DateTime).First().DateChanged.DateTime;
                    } catch {
                        return Created;
                    }
                }
            }
		}

		/// <summary>
		/// Length returns the same value as FileSize.
		/// </summary>
		public Int64 Length {
			get { return _dataObject.FormatInfo.FileSize; }
		}

        internal IVFileData(Int32 id) {
            DataObject dataObject;
            DataFactory.Instance.GetDataObject(id, out dataObject);
            if (dataObject == null) {
                // An unknown id throws instead of producing an instance without a data object.
                throw new IVFileNotFoundException(String.Format("File with id {0} was not found", id));
            }
            _dataObject = dataObject;
        }
		
		internal IVFileData(DataObject dataObject)
		{
			if (dataObject == null)
			{
				// Rejecting null here means no property needs its own null check.
				throw new NullReferenceException("Parameter dataObject can not be null");
			}
			_dataObject = dataObject;
		}

        public Boolean QueryDistinctAccess(IVAccessLevel access) {
            // The default level asks for no rights, so it is granted without a lookup.
            if (access == default(IVAccessLevel)) {
                return true;
            }
            // Only the direct rights of the current user on the file's album are read.
            Int32 accessLevel = DataFactory.Instance.GetDirectUserRights(_dataObject.AlbumId, DataFactory.Instance.ISecurity.CurrentUser());
            switch (access) {
                case IVAccessLevel.ReadAccess:
                    // ReadAccess tests bit 16 of those rights. Every other level returns false.
                    return ((accessLevel & 16) == 16);
            }
            return false;
        }

        //Factory request Method
        public static IVFileData Parse(object property)
		{
			// The default asks for read access.
			return Parse(property, IVAccessLevel.ReadAccess);
		}

        //Factory request Method
        public static IVFileData Parse(object property, IVAccessLevel accessLevel) {
            String url;
            String altText = null;
            
            if (property is string)
			{
				url = property as String;
            } else if ("ImageType".Equals(property.GetType().ToString()) || "ImageStoreNET.ImageType".Equals(property.GetType().ToString()))
			{
                //Unfortunatly it is not posible to cast to ImageStoreNET.ImageType because it is internal
                url = ((PropertyString)property).Value != null ? ((PropertyString)property).Value.ToString() : null;
                // The alt text is the third '~'-separated value of the query string:
                // "img?x~y~Sunset" gives "Sunset". With fewer values it stays null.
                if (url != null && url.IndexOf("?") > -1) {
                    string queryString = url.Substring(url.IndexOf("?") + 1);
                    string[] values = queryString.Split('~');
                    if (values.Length > 2) {
                        altText = values[2];
                    }
                }
			}
			else 
			{
				// Any other type throws.
				throw new Exception ("Not a valid ImageVault property");
			}
            IVUrlBuilder ub = IVUrlBuilder.ParseUrl(url);
            if (ub != null) {
                IVFileData file = IVDataFactory.GetFile(ub.Id, accessLevel);
                if (altText != null) {
                    // The alt text from the property overrides the data object's AltText, for this
                    // instance only.
                    file._altText = altText;
                }
                return file;
            }
			// A url that IVUrlBuilder cannot parse gives null.
			return null;
		}

        #region IFileHandler Members

        /// <summary>
        /// Every IFileHandler operation throws ApplicationException, reading included.
        /// </summary>
        public void Delete() {
            throw new ApplicationException("ImageVault does not support delete with Unified File System");
        }

        public void MoveTo(IDirectoryHandler dir) {
            throw new ApplicationException("ImageVault does not support move with Unified File System");
        }

        public void Rename(String newName) {
            throw new ApplicationException("ImageVault does not support rename with Unified File System");
        }

        public Stream OpenRead() {
            throw new ApplicationException("ImageVault does not support read with Unified File System");
        }

        public Stream OpenWrite() {
            throw new ApplicationException("ImageVault does not support upload with Unified File System");
        }

        #endregion
    }
}
