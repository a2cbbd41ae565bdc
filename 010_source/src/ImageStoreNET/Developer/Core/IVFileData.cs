#region Imports

using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.ComponentModel;
using System.Xml.Serialization;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using EPiServer.FileSystem.Handler;

#endregion

namespace ImageStoreNET.Developer.Core
{
	#region IVFileData

	/// <summary>
	/// Contains data about a single file, an object of this type can not be created using its constructor. Use IVDataFactory.GetFile() which returns an object of 
	/// this type.
	/// </summary>
    public class IVFileData : IFileHandler
	{
		#region Private Members

		/// <summary>
		/// _dataObject is always set by a constructor. The other fields are caches where 0 or null
		/// means "not read yet", so a stored value that really is 0 or null is read again on every
		/// call.
		/// </summary>
		private DataObject _dataObject;
		private int _id;
		private string _filename;
		private string _colorDepth;
		private string _colorSpace;
		private string _extension;
		private string _metaDataDefaultValue;
		private string _altText;
		private int _albumId;
		private IVAlbumData _album;
		private string _albumName;
        private string _linkURL;
        private User _user;
		private IVCategoryCollection _categories;
		private IVMetaDataCollection _metaDataCollection;
		private IVConversionFormatCollection _conversionFormatCollection;
        /// <summary>
        /// One builder per instance, reused by LinkURL.
        /// </summary>
        private IVUrlBuilder _ub = new IVUrlBuilder();

		#endregion

		#region Public Properties
		/// <summary>
		/// The file id
		/// </summary>
		public int Id
		{
			get
			{
				if(_id == 0)
					_id = _dataObject.Id;
				return _id;
			}
		}
		/// <summary>
		/// The original filename
		/// </summary>
		public string FileName
		{
			get
			{
				if(_filename == null)
					_filename = _dataObject.OriginalFilename;
				return _filename;
			}
		}
		/// <summary>
		/// Designates if the file is an image
		/// </summary>
		public bool IsImage
		{
			get
			{
				return _dataObject.IsImage;
			}
		}
		/// <summary>
		/// The width, 0 if not an image
		/// </summary>
		public int Width
		{
			get
			{
				return _dataObject.Width;
			}
		}
		/// <summary>
		/// The height, 0 if not an image
		/// </summary>
		public int Height
		{
			get
			{
				return _dataObject.Height;
			}
		}
		/// <summary>
		/// The color depth
		/// </summary>
		public string ColorDepth
		{
			get
			{
				if(_colorDepth == null)
					_colorDepth =  _dataObject.FormatInfo.Depth;
				return _colorDepth;
			}
		}
		/// <summary>
		/// The resolution
		/// </summary>
		public int Resolution
		{
			get
			{
				return _dataObject.FormatInfo.Resolution;
			}
		}
		/// <summary>
		/// The color space
		/// </summary>
		public string ColorSpace
		{
			get
			{
				if(_colorSpace == null)
					_colorSpace = _dataObject.FormatInfo.ColorSpace;
				return _colorSpace;
			}
		}
		/// <summary>
		/// The extension
		/// </summary>
		public string Extension
		{
			get
			{
				if(_extension == null)
					_extension = _dataObject.FormatInfo.Extension;
				return _extension;
			}
		}
		/// <summary>
		/// The file size
		/// </summary>
		public long FileSize
		{
			get
			{
				return _dataObject.FormatInfo.FileSize;
			}
		}
		/// <summary>
		/// The default metadata value (MetaDataKey.Id = 1)
		/// </summary>
		public string Title
		{
			get
			{
				if(_metaDataDefaultValue == null)
					_metaDataDefaultValue = _dataObject.MetaDataDefaultValue;
				return _metaDataDefaultValue;
			}
		}
		/// <summary>
		/// The value of the alt text (MetaDataKey.Id = 13)
		/// </summary>
		public string AltText
		{
			get
			{
				if(_altText == null)
					_altText = _dataObject.AltText;
				return _altText;
			}
		}
		/// <summary>
		/// The album id
		/// </summary>
		public int AlbumId
		{
			get
			{
				if(_albumId == 0)
					_albumId = _dataObject.AlbumId;
				return _albumId;
			}
		}
		/// <summary>
		/// An instance of IVAlbumData which contains data about the album
		/// </summary>
		public IVAlbumData Album
		{
			get
			{
				if(_album == null)
					_album = new IVAlbumData(_dataObject.Album);
				return _album;
			}
		}
		/// <summary>
		/// The name of the album
		/// </summary>
		public string AlbumName
		{
			get
			{
				if(_albumName == null)
					_albumName = _dataObject.TranslatedAlbumName;
				return _albumName;
			}
		}
		/// <summary>
		/// A linkURL which can be used to reference to this file from i.e. a HTML img-tag
		/// </summary>
		public string LinkURL
		{
			get
			{
				if(_linkURL == null)
				{
					_ub.Id = Id;
					_linkURL = _ub.ToString();
				}
				return _linkURL;
			}
		}

        public User CreatedBy
        {
            get
            {
                // Resolved once from the stored user name, then cached.
                if (_user == null)
                    _user = DataFactory.Instance.ISecurity.GetUser(_dataObject.UserName);
                return _user;
            }
        }

		/// <summary>
		/// An instance of IVCategoryCollection which contains all assigned categories of this file. This property is also writeable,
		/// but no changes are persisted automatically
		/// </summary>
		public IVCategoryCollection Categories
		{
			get
			{
				if(_categories == null)
					_categories = new IVCategoryCollection(_dataObject.Categories);
				return _categories;
			}
			// Replaces only the cached collection; nothing is persisted.
			set
			{
				_categories = value;
			}
		}
		/// <summary>
		/// An instance of IVMetaDataCollection which contains all MetaData information of this file. This property is
		/// read-only.
		/// </summary>
		public IVMetaDataCollection MetaData
		{
			get
			{
				if(_metaDataCollection == null)
					_metaDataCollection = new IVMetaDataCollection(_dataObject.MetaData);
				return _metaDataCollection;
			}
		}
		/// <summary>
		/// An instance of IVConversionFormatCollection which contains all conversion formats applied to the file.
		/// </summary>
		public IVConversionFormatCollection ConversionFormats
		{
			get
			{
				// Conversion formats are loaded only for images, and they are taken from the
				// file's album. Non-images cache an empty collection so the check is not repeated.
				if(_conversionFormatCollection == null && IsImage)
				{
					ConversionFormatList conversionFormats = new ConversionFormatList();
					DataFactory.Instance.GetConversionFormats(conversionFormats, AlbumId);
					_conversionFormatCollection = new IVConversionFormatCollection(conversionFormats, Id);													
				}
				else if (_conversionFormatCollection == null)
				{
					_conversionFormatCollection = new IVConversionFormatCollection();
				}
				return _conversionFormatCollection;
			}
		}

		#endregion

        #region IFileHandler Members

        public DateTime Created
        {
            get
            {
                return _dataObject.DateAdded;
            }
        }

        public bool IsArchived
        {
            get
            {
                return _dataObject.IsArchived;
            }
        }

        public string Name
        {
            get
            {
                // IFileHandler.Name returns Title, the default metadata value, not the original
                // file name.
                return Title;
            }
        }

        public DateTime Changed
        {
            get
            {
                // No separate change date exists, so Created is reported.
                return Created;
            }
        }

        public long Length
        {
            get { return this.FileSize; }
        }

        #endregion
        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">A valid file id</param>
		internal IVFileData(int id)
		{
			// Throws IVFileNotFoundException when the lookup gives no object.
			DataObject dataObject;
			DataFactory.Instance.GetDataObject(id, out dataObject);
			if(dataObject == null)
				throw new IVFileNotFoundException(string.Format("File with id {0} was not found", id));
			_dataObject = dataObject;
		}

		internal IVFileData(DataObject dataObject)
		{
			if(dataObject == null)
				throw new NullReferenceException("Parameter dataObject can not be null");
			_dataObject = dataObject;
		}

        /// <summary>
		/// Can be used to determine to which extent a user is allowed to access a file
		/// </summary>
		/// <param name="access">A value in the enum IVAccessLevel which defines requested access level</param>
		/// <returns>true or false depending on permissions</returns>
		public bool QueryDistinctAccess(IVAccessLevel access)
		{
			if(access == IVAccessLevel.NoAccess)
				return true;
			// Rights are read for the file's album, not for the file itself.
			int userAccess = DataFactory.Instance.GetDirectUserRights(_dataObject.AlbumId, DataFactory.Instance.ISecurity.CurrentUser());
			switch(access)
			{
				case IVAccessLevel.ReadAccess:
					// ReadAccess requires bit 16 to be set in those rights.
					return (userAccess & 16) == 16;
				default:
					return false;
			}
		}

       

		/// <summary>
		/// A static method which parses an object containing a valid ImageVault reference, i.e. EPeP.ImageType or a valid ImageVault xml snippet.
		/// </summary>
		/// <param name="property">An object containing a valid ImageVault reference, i.e. a IV-EPeP ImageType object on which the ToString returns a valid ImageVault Url and which also might contain an Alternative text, also a valid xml snippet from ImageVault is accepted as input.</param>
		/// <returns>An instance of IVFileData, null if no image could be found</returns>
		public static IVFileData Parse(object property)
		{
			return Parse(property, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// A static method which parses an object containing a valid ImageVault reference, i.e. EPeP.ImageType or a valid ImageVault xml snippet.
		/// </summary>
		/// <param name="property">An object containing a valid ImageVault reference, i.e. a IV-EPeP ImageType object on which the ToString returns a valid ImageVault Url and which also might contain an Alternative text, also a valid xml snippet from ImageVault is accepted as input.</param>
		/// <param name="accessLevel">Defines which permission a user needs to have in order to access the image. A numer of classes and/or methods is available to determine permissions independant of the(se) call(s).</param>
		/// <returns>An instance of IVFileData, null if no image could be found</returns>
		public static IVFileData Parse(object property, IVAccessLevel accessLevel)
		{
			string tmp;
			string AltText = null;
			// property must not be null, because GetType would throw. A string is used as is. An
			// ImageType is matched by its full type name, and any other type throws.
			if(property is string)
				tmp = property as string;
			else if("ImageType".Equals(property.GetType().ToString()) || "ImageStoreNET.ImageType".Equals(property.GetType().ToString()))
			{
				tmp = ((EPiServer.Core.PropertyString)property).Value == null ? null : ((EPiServer.Core.PropertyString)property).Value.ToString( );
				if(tmp != null && tmp.IndexOf("?") > -1)
				{
					
					// The alt text is the third '~'-separated field after "?". For example,
					// "x?a~b~c" gives AltText "c". With fewer than three fields the alt text stays
					// null.
					string query = tmp.Substring(tmp.IndexOf("?")+1);
					string[] parms = query.Split('~');
					if(parms.Length > 2)
						AltText = parms[2];
				}
			}
			else
				throw new Exception("Not a valid ImageVault property");
            // A URL that cannot be parsed makes the method return null instead of throwing.
            IVUrlBuilder ub = IVUrlBuilder.ParseUrl(tmp);
			if(ub != null)
			{
				IVFileData imgData = IVDataFactory.GetFile(ub.Id, accessLevel);
				// The alt text parsed from the property is written into the cache, so AltText
				// returns it instead of the stored value.
				if(AltText != null)
					imgData._altText = AltText;
				return imgData;
			}
			return null;
		}

        #region IFileHandler Members
        /// <summary>
        /// Mutations and stream access are not available through the Unified File System, so all of
        /// these members throw.
        /// </summary>
        public void Delete()
        {
            throw new ApplicationException("ImageVault does not support delete with Unified File System");
        }

        public void MoveTo(IDirectoryHandler dir)
        {
            throw new ApplicationException("ImageVault does not support move with Unified File System");
        }

        public void Rename(string newName)
        {
            throw new ApplicationException("ImageVault does not support rename with Unified File System");
        }

        public Stream OpenRead()
        {
            throw new ApplicationException("ImageVault does not support read with Unified File System");
        }

        public Stream OpenWrite()
        {
            throw new ApplicationException("ImageVault does not support upload with Unified File System");
        }
        #endregion
	}

	#endregion
}
