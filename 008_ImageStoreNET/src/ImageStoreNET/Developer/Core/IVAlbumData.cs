/*
 * Exposes an Album as a directory in EPiServer's unified file system. Property getters read from
 * the wrapped album on first use and cache the result. GetDirectories wraps the child albums and
 * GetFiles wraps the album's images in IVFileData, while every operation that would change the
 * album throws ApplicationException. For authorization it hands out an IVAccessControlList built
 * from the album's rights, and QueryDistinctAccess checks the current user's direct rights on the
 * album. Instances come from an Album object, optionally with an indent, or from an album id
 * loaded as the system user.
 */
using System;
using System.Collections;
using ImageStoreNET.Classes.Data;
using EPiServer.FileSystem.Handler;
using ImageStoreNET.Developer.Security;
using EPiServer.Security;

namespace ImageStoreNET.Developer.Core
{
    public class IVAlbumData : IDirectoryHandler, ICustomAuthorization
    {
        /// <summary>
        /// 0, null and -1 in these fields mean "not read yet"; a real value equal to the marker,
        /// such as an album id of 0, is simply read again on every call.
        /// </summary>
        int _id = 0;
        string _name = null;
        string _description = null;
        /// <summary>
        /// -1 is the marker here because 0 is a real image count.
        /// </summary>
        int _nrOfFiles = -1;
        private Album _album;
        private int _parentAlbumId = 0;
        private IVAlbumData _parentAlbum;
        private int _indent = 0;
        private string _path = null;
        private IVMetaDataCollection _metaData;

        public int Id
        {
            get
            {
                if (_id == 0) _id = _album.Id;
                return _id;
            }
        }
        public string Name
        {
            get
            {
                if (_name == null) _name = _album.TranslatedName;
                return _name;
            }
        }
        public string Description
        {
            get
            {
                if (_description == null) _description = _album.Description;
                return _description;
            }
        }
        public int NrOfFiles
        {
            get
            {
                if (_nrOfFiles == -1) _nrOfFiles = _album.NrOfImages;
                return _nrOfFiles;
            }
        }

        public int ParentAlbumId
        {
            get
            {
                if (_parentAlbumId == 0) _parentAlbumId = _album.ParentAlbumId;
                return _parentAlbumId;
            }
        }
        
        public IVAlbumData ParentAlbum
        {
            get
            {
                // Wraps _album.ParentAlbum with indent 0; if that is null the constructor throws
                // NullReferenceException.
                if (_parentAlbum == null) _parentAlbum = new IVAlbumData(_album.ParentAlbum);
                return _parentAlbum;
            }
        }

        public int Indent
        {
            get
            {
                // Only the two-argument constructor sets this; the other constructors leave it 0.
                return _indent;
            }
        }

        public string Path
        {
            get
            {
                if (_path == null) _path = _album.AlbumTranslatedPath;
                return _path;
            }
        }

        public IVMetaDataCollection MetaData
        {
            get
            {
                if (this._metaData == null)
                {
                    this._metaData = new IVMetaDataCollection(_album.MetaData);
                }
                return this._metaData;
            }
        }

        internal IVAlbumData(Album album)
            : this(album, 0)
        {
        }

        internal IVAlbumData(Album album, int indent)
        {
            // Checked up front because every getter dereferences _album.
            if (album == null) throw new NullReferenceException("Parameter album can not be null");

            _album = album;
            _indent = indent;
        }

        internal IVAlbumData(int albumId)
        {
            // Loaded as DataFactory.SystemUser rather than the current user; a null result becomes
            // IVAlbumNotFoundException.
            Album album = DataFactory.Instance.GetAlbum(albumId, DataFactory.SystemUser, EffectiveAlbumRights.SeeAccess, true);

            if (album == null)
            {
                throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
            }
            _album = album;
        }

        #region IDirectoryHandler Members

        public IDirectoryHandler[] GetDirectories()
        {
            ArrayList list = new ArrayList();

            // Each child is wrapped with indent 0, and the ArrayList is turned into the typed
            // array the interface requires.
            foreach (Album a in _album.ChildAlbums)
            {
                list.Add(new IVAlbumData(a));
            }
            return (IDirectoryHandler[])list.ToArray(typeof(IDirectoryHandler));
        }

        public IFileHandler[] GetFiles()
        {
            ArrayList list = new ArrayList();

            // Images are read as DataFactory.SystemUser, not the current user, and each one is
            // wrapped in an IVFileData.
            DataObjectList images = DataFactory.Instance.GetImages(_album.Id, ArchiveSearchOptions.Both, 0, false, true, DataFactory.SystemUser, true);

            foreach (DataObject image in images)
            {
                list.Add(new IVFileData(image));
            }
            return (IFileHandler[])list.ToArray(typeof(IFileHandler));
        }

        public void Delete()
        {
            throw new ApplicationException("ImageVault does not support delete with Unified File System");
        }

        public void Rename(string newName)
        {
            throw new ApplicationException("ImageVault does not support rename with Unified File System");
        }

        public void MoveTo(IDirectoryHandler dir)
        {
            throw new ApplicationException("ImageVault does not support move with Unified File System");
        }

        public IDirectoryHandler CreateSubdirectory(string name)
        {
            throw new ApplicationException("ImageVault does not support create with Unified File System");
        }

        public IFileHandler CreateFile(string name)
        {
            throw new ApplicationException("ImageVault does not support upload with Unified File System");
        }

        #endregion

        #region ICustomAuthorization Members

        /// <summary>
        /// Builds a new list on every call, so the album's rights are queried again each time.
        /// </summary>
        AccessControlList ICustomAuthorization.GetACL()
        {
            return new IVAccessControlList(_album);
        }

        /// <summary>
        /// Tests if the current user has a certain distinct access level on the album
        /// </summary>
        /// <param name="access">The access level</param>
        public bool QueryDistinctAccess(IVAccessLevel access)
        {
            // NoAccess succeeds without a query. ReadAccess succeeds only when the Browse bit is
            // among the direct rights, so rights containing Browse give true; every other level
            // gives false.
            if (access == IVAccessLevel.NoAccess) return true;

            int rights = DataFactory.Instance.GetDirectUserRights(this.Id, IVDataFactory.CurrentUser);

            IVAccessLevel levelToQuery = access;
            return  (levelToQuery == IVAccessLevel.ReadAccess && (rights & RightName.Browse) == RightName.Browse);
        }

        #endregion
    }
}
