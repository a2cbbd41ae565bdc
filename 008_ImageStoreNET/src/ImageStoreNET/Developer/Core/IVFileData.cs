using System;
using EPiServer.FileSystem;
using EPiServer.FileSystem.Handler;
using ImageStoreNET.Classes.Data;
using System.IO;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// A class that represents a file in ImageVault
    /// </summary>
    public class IVFileData : IFileHandler
    {
        /// <summary>
        /// Wraps one DataObject and exposes its values read-only. Most getters cache the first
        /// value they read, so later changes to the DataObject are not seen through this object.
        /// </summary>
        DataObject _dataObject;
        string _filename;
        IVConversionFormatCollection _conversionFormatCollection;
        IVUrlBuilder _ub = new IVUrlBuilder();
        int _id = 0;
        string _colorDepth = null;
        string _colorSpace = null;
        string _extension = null;
        string _metaDataDefaultValue = null;
        string _altText = null;
        int _albumId = 0;
        IVAlbumData _album = null;
        string _albumName = null;
        string _linkURL = null;
        EPiServer.DataAbstraction.UserSid _user = null;
        IVCategoryCollection _categories = null;
        IVMetaDataCollection _metaDataCollection = null;

        #region Properties

        /// <summary>
        /// Gets the id of the file (id = data_media_map)
        /// </summary>
        public int Id
        {
            get
            {
                // Zero marks "not yet read", so a file whose DataObject.Id is 0 is read again on
                // every call.
                if (_id == 0)
                {
                    _id = _dataObject.Id;
                }
                return _id;
            }
        }
        /// <summary>
        /// Gets the original file name
        /// </summary>
        public string FileName
        {
            get
            {
                // Null marks "not yet read" here and in the other string getters, so a null source
                // value is fetched again on each access.
                if (_filename == null)
                {
                    _filename = _dataObject.OriginalFilename;
                }
                return _filename;
            }
        }
        /// <summary>
        /// Gets whether the file object is an image or not
        /// </summary>
        public bool IsImage
        {
            get
            {
                return _dataObject.IsImage;
            }
        }
        /// <summary>
        /// Gets the image width of the original image
        /// </summary>
        public int Width
        {
            get
            {
                return _dataObject.Width;
            }
        }
        /// <summary>
        /// Gets the image height of the original image
        /// </summary>
        public int Height
        {
            get
            {
                return _dataObject.Height;
            }
        }
        /// <summary>
        /// Gets the color depth of the original image
        /// </summary>
        public string ColorDepth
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
        
        /// <summary>
        /// Gets the image resolution of the original image
        /// </summary>
        public int Resolution
        {
            get
            {
                return _dataObject.FormatInfo.Resolution;
            }
        }
        /// <summary>
        /// Gets the color space of the original file (e.g. RGB, CMYK, Indexed)
        /// </summary>
        public string ColorSpace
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
        /// Gets the file extension of the original file (e.g. .tif .gif .jpg .pdf)
        /// </summary>
        public string Extension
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
        /// Gets the file size in bytes of the original file
        /// </summary>
        public long FileSize
        {
            get
            {
                return _dataObject.FormatInfo.FileSize;
            }
        }

        public string Title
        {
            get
            {
                // Title is the metadata default value, not the file name. IFileHandler.Name and
                // sorting by Title both use it.
                if (_metaDataDefaultValue == null)
                {
                    _metaDataDefaultValue = _dataObject.MetaDataDefaultValue;
                }
                return _metaDataDefaultValue;
            }
        }

        public string AltText
        {
            get
            {
                // Parse can fill this field with alt text from the property value beforehand. That
                // value then wins over DataObject.AltText.
                if (_altText == null)
                {
                    _altText = _dataObject.AltText;
                }

                return _altText;
            }
        }
        /// <summary>
        /// Gets the album ID that the file belongs to
        /// </summary>
        public int AlbumId
        {
            get
            {
                // Zero again marks "not yet read".
                if (_albumId == 0)
                {
                    _albumId = _dataObject.AlbumId;
                }
                return _albumId;
            }
        }
        /// <summary>
        /// Gets the album that the file belongs to
        /// </summary>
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
        /// Gets the name of the album that the file belongs to
        /// </summary>
        public string AlbumName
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
        /// An URL to the file
        /// </summary>
        public string LinkURL
        {
            get
            {
                // The shared builder is given this file's Id before it builds the URL. The
                // resulting URL is kept for the life of the object.
                if (_linkURL == null)
                {
                    _ub.Id = Id;
                    _linkURL = _ub.ToString();
                }
                return _linkURL;
            }
        }

        /// <summary>
        /// The Id of the user who uploaded the file (have been renamed to 'CreatedBy' with the introduction of the UFS enhancement)
        /// </summary>
        public EPiServer.DataAbstraction.UserSid CreatedBy
        {
            get
            {
                if (_user == null)
                {
                    _user = _dataObject.User;
                }
                return _user;
            }
        }
        /// <summary>
        /// A collection of categories
        /// </summary>
        public IVCategoryCollection Categories
        {
            get
            {
                if (_categories == null)
                {
                    // The setter replaces the cached collection. Assigning null makes the next get
                    // rebuild it from the data object.
                    _categories = new IVCategoryCollection(_dataObject.Categories);
                }
                return _categories;
            }
            set
            {
                _categories = value;
            }
        }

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
        /// A collection of conversionformats of the file
        /// </summary>
        public IVConversionFormatCollection ConversionFormats
        {
            get
            {
                // Only images get conversion formats, which are looked up by the file's album.
                // Non-images get an empty collection, which is cached as well.
                if (_conversionFormatCollection == null && this.IsImage)
                {
                    ConversionFormatList conversionFormats = new ConversionFormatList();
                    DataFactory.Instance.GetConversionFormats(conversionFormats, this.AlbumId);

                    _conversionFormatCollection = new IVConversionFormatCollection(conversionFormats, this.Id);
                }
                else if (_conversionFormatCollection == null)
                {
                    _conversionFormatCollection = new IVConversionFormatCollection();
                }
                return _conversionFormatCollection;
            }
        }
        #endregion

        #region Internal use
        /// <summary>
        /// Create a new IVFileData object. This file can NOT be updated
        /// </summary>
        /// <param name="id">ID of the file that will be loaded (Id is the id in the media_map table)</param>
        internal IVFileData(int id)
        {
            DataObject dataObject;
            // Looks up the file by media map id. A null result becomes IVFileNotFoundException
            // rather than a later null dereference.
            DataFactory.Instance.GetDataObject(id, out dataObject);

            if (dataObject == null)
            {
                throw new IVFileNotFoundException(String.Format("File with id {0} was not found", id));
            }
            _dataObject = dataObject;
        }
        internal IVFileData( DataObject dataObject )
        {
            // Null input throws NullReferenceException, not ArgumentNullException.
            if (dataObject == null)
            {
                throw new NullReferenceException("Parameter dataObject can not be null");
            }

            _dataObject = dataObject;
        }

        #endregion
        #region Security
        /// <summary>
        /// Queries the file for the users access to the file. This method only queries for the 
        /// access defined in the file itself, not any inherited access. Security propagation is done
        /// in the ImageStore class
        /// </summary>
        /// <param name="access">access level to check for</param>
        /// <returns>True if access was given, false otherwise</returns>
        public bool QueryDistinctAccess(Security.IVAccessLevel access)
        {
            // NoAccess is granted without querying any rights.
            if (access == Security.IVAccessLevel.NoAccess)
            {
                return true;
            }

            // Only rights set directly on the file's album are read here.
            int accessRights = DataFactory.Instance.GetDirectUserRights(_dataObject.AlbumId, IVDataFactory.CurrentUser);

            switch (access)
            {
                // Read access requires the bit with value 16 in the returned mask. Every level
                // other than NoAccess and ReadAccess returns false.
                case Security.IVAccessLevel.ReadAccess:
                    return (accessRights & 16) == 16;
            }

            return false;
        }
        #endregion
        /// <summary>
        /// Parses a value, typically an EPiServer Image property, into an IVFileData object
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public static IVFileData Parse(object property)
        {
            // The one-argument form asks for read access.
            return Parse(property, Security.IVAccessLevel.ReadAccess);
        }
        /// <summary>
        /// Parses a value, typically an EPiServer Image property, into an IVFileData object
        /// </summary>
        /// <param name="property"></param>
        /// <param name="accessLevel"></param>
        /// <returns></returns>
        public static IVFileData Parse(object property, Security.IVAccessLevel accessLevel)
        {
            string url;
            string alt = null;

            // A string is taken as the URL itself. An ImageType property supplies its Value as
            // text, and a null Value returns null instead of throwing.
            if (property is string)
            {
                url = (string)property;
            }
            else if (property is ImageType)
            {
                object value = ((EPiServer.Core.PropertyData)property).Value;
                if (value == null)
                {
                    return null;
                }
                url = value.ToString();

                // The alt text is the third '~'-separated part after the first '?'. Example:
                // "img?12~abc~Sunset" gives "Sunset". With fewer than three parts, alt stays null.
                if (url != null && url.IndexOf("?") > -1)
                {
                    string[] arr = url.Substring(url.IndexOf("?") + 1).Split('~');
                    if (arr.Length > 2)
                    {
                        alt = arr[2];
                    }
                }
            }
            else
            {
                // Any type other than string or ImageType throws.
                throw new Exception("Not a valid ImageVault property");
            }

            // A URL that IVUrlBuilder cannot parse gives null. Otherwise the file is loaded with
            // the requested access level.
            IVUrlBuilder ub = IVUrlBuilder.ParseUrl(url);
            if (ub != null)
            {
                IVFileData file = IVDataFactory.GetFile(ub.Id, accessLevel);

                if (alt != null)
                {
                    file._altText = alt;
                }

                return file;
            }
            return null;
        }

        #region IFileHandler Members

        /// <summary>
        /// Unified File System delete, move, rename, read and write all throw ApplicationException.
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

        public DateTime Created
        {
            get
            {
                return this._dataObject.DateAdded;
            }
        }

        public bool IsArchived
        {
            get { return this._dataObject.IsArchived; }
        }

        /// <summary>
        /// Name maps to Title, Changed to Created, and Length to FileSize.
        /// </summary>
        public string Name
        {
            get { return this.Title; }
        }

        public DateTime Changed
        {
            get { return this.Created; }
        }

        public long Length
        {
            get
            {
                return this._dataObject.FormatInfo.FileSize;
            }
        }

        #endregion
    }
}
