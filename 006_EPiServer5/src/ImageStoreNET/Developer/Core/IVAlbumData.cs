/*
 * Wraps one ImageVault album as a directory node for the Unified File System and for page
 * templates that list albums. Each property reads its value from the wrapped Album on first access
 * and caches it in a field, so later changes to the album are not seen by this instance. Child
 * albums and files are built fresh on each GetDirectories or GetFiles call, with files fetched
 * through DataFactory as the system user. Every method of IDirectoryHandler that would change the
 * store throws. LinkURL and QueryDistinctAccess depend on the current HTTP request and the current
 * user.
 */
using System;
using System.Collections;
using System.Web;
using System.Text;
using EPiServer.Web.Hosting.Versioning;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.WebControls;

namespace ImageStoreNET.Developer.Core
{
    public class IVAlbumData : IDirectoryHandler
    {
        /// <summary>
        /// The wrapped album; the constructors guarantee it is non-null and every lazy property
        /// reads from it.
        /// </summary>
        private Album _album;

        /// <summary>
        /// 0 doubles as "not loaded", so an album whose Id is 0 is read again from _album on each
        /// call.
        /// </summary>
        private int _id;
        private string _name;
        private string _description;
        private int _parentAlbumId;
        private IVAlbumData _parentAlbum;
        private int _indent;
        private string _path;
        /// <summary>
        /// -1 means "not counted yet"; a real count of 0 is cached like any other value.
        /// </summary>
        private int _nrOfFiles = -1;

        #region "properties"

        private IVMetaDataCollection _metaData;

        public int Id
        {
            get
            {
                if (_id == 0)
                {
                    _id = _album.Id;
                }
                return _id;
            }
        }
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = _album.TranslatedName;
                }
                return _name;
            }
        }
        public string Description
        {
            get
            {
                if (_description == null)
                {
                    _description = _album.Description;
                }
                return _description;
            }
        }
        public int NrOfFiles
        {
            get
            {
                if (_nrOfFiles == -1)
                {
                    // Counts only the direct images of this album (non-recursive), which costs a
                    // full GetFiles call the first time.
                    _nrOfFiles = GetFiles().Length;
                }
                return _nrOfFiles;
            }
        }
        public int ParentAlbumId
        {
            get
            {
                // As with Id, a parent id of 0 is treated as "not loaded" and re-read every time.
                if (_parentAlbumId == 0)
                {
                    _parentAlbumId = _album.ParentAlbumId;
                }
                return _parentAlbumId;
            }
        }
        public IVAlbumData ParentAlbum
        {
            get
            {
                if (_parentAlbum == null)
                {
                    // If _album.ParentAlbum is null, the IVAlbumData constructor throws, so this
                    // getter throws for an album without a parent.
                    _parentAlbum = new IVAlbumData(_album.ParentAlbum);
                }
                return _parentAlbum;
            }
        }

        public int Indent
        {
            get { return _indent; }
        }
        public string Path
        {
            get
            {
                if (_path == null)
                {
                    _path = _album.AlbumTranslatedPath;
                }
                return _path;
            }
        }
        public IVMetaDataCollection MetaData
        {
            get
            {
                if (_metaData == null)
                {
                    _metaData = new IVMetaDataCollection(_album.MetaData);
                }
                return _metaData;
            }
        }

        /// <summary>
        /// Builds a relative query string that keeps the current request's parameters and points
        /// the OPEN_ALBUM key at this album. For example, a request with x=1&amp;x=2 and Id 7 gives
        /// "?x=1&amp;x=2&amp;" + OPEN_ALBUM + "=7". Needs HttpContext.Current to be set.
        /// </summary>
        public string LinkURL
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                bool first = true;
                // Copy existing querystring parameters
                string[] keys = HttpContext.Current.Request.QueryString.AllKeys;
                if (keys != null)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        // Null keys (a bare value such as "?foo") are skipped, and any existing
                        // OPEN_ALBUM value is dropped case-insensitively so the link carries only
                        // the new one.
                        if (keys[i] != null && !keys[i].ToLower().Equals(IVAlbumTreeData.OPEN_ALBUM.ToLower()))
                        {
                            string[] values = HttpContext.Current.Request.QueryString.GetValues(keys[i]);
                            if (values != null)
                            {
                                string key = HttpUtility.UrlEncode(keys[i]);
                                // A key with several values is written once per value, so
                                // multi-valued parameters survive the round trip.
                                for (int j = 0; j < values.Length; j++)
                                {
                                    string value = HttpUtility.UrlEncode(values[j]);

                                    if (first)
                                    {
                                        sb.Append("?" + key + "=" + value);
                                        first = false;
                                    }
                                    else
                                    {
                                        sb.Append("&" + key + "=" + value);
                                    }
                                }
                            }
                        }
                    }
                }

                // If no parameters were copied, "first" is still true and this becomes the leading
                // "?".
                sb.Append((first ? "?" : "&") + IVAlbumTreeData.OPEN_ALBUM + "=" + Id);

                return sb.ToString();
            }
        }
        #endregion

        #region "constructors"
        internal IVAlbumData(Album album) : this(album, 0) { }
        /// <summary>
        /// Indent is only stored for callers that draw album trees; nothing else in this class
        /// reads it.
        /// </summary>
        internal IVAlbumData(Album album, int indent) {
            if (album == null) {
                throw new NullReferenceException("Parameter album can not be null");
            }
            _album = album;
            _indent = indent;
        }

        /// <summary>
        /// Loads the album as the system user with read access, so the lookup does not depend on
        /// the current user's rights; Indent stays 0.
        /// </summary>
        internal IVAlbumData(int albumId) {
            Album album = DataFactory.Instance.GetAlbum(albumId, DataFactory.Instance.SystemUser, EffectiveAlbumRights.ReadAccess, true);
            if (album == null) {
                throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
            }
            _album = album;
        }

        #endregion

        #region IDirectoryHandler Members

        /// <summary>
        /// Each child is wrapped with indent 0 and its own empty caches.
        /// </summary>
        public IDirectoryHandler[] GetDirectories() {
            ArrayList folders = new ArrayList();
            foreach (Album album in _album.ChildAlbums) {
                folders.Add(new IVAlbumData(album));
            }
            return (IDirectoryHandler[])folders.ToArray(
                typeof(IDirectoryHandler));
        }

        public IFileHandler[] GetFiles() {
            return GetFiles(false);
        }
        public IFileHandler[] GetFiles(bool recursive) {
            ArrayList files = new ArrayList();
            // Asks only for images, as the system user, optionally including sub-albums; each
            // result becomes an IVFileData.
            DataObjectList dataObjects = DataFactory.Instance.GetImages(_album.Id, ArchiveSearchOptions.OnlyImages, 0, false, true, DataFactory.Instance.SystemUser,recursive);
            foreach (DataObject obj in dataObjects) {
                files.Add(new IVFileData(obj));
            }
            return (IFileHandler[])files.ToArray(typeof(IFileHandler));
        }

        public void Delete() {
            throw new ApplicationException("ImageVault does not support delete with Unified File System");
        }

        public void Rename(string newName) {
            throw new ApplicationException("ImageVault does not support rename with Unified File System");
            
        }

        public void MoveTo(IDirectoryHandler dir) {
            throw new ApplicationException("ImageVault does not support move with Unified File System");
        }

        public IDirectoryHandler CreateSubdirectory(string name) {
            throw new ApplicationException("ImageVault does not support create with Unified File System");

        }

        public IFileHandler CreateFile(string name) {
            throw new ApplicationException("ImageVault does not support upload with Unified File System");
        }

        #endregion

        #region "Misc
        /// <summary>
        /// NoAccess is granted without a lookup. ReadAccess checks that every READRIGHTS bit is set
        /// in the current user's direct rights on this album; any other level returns false.
        /// </summary>
        public bool QueryDistinctAccess(ImageStoreNET.Developer.Security.IVAccessLevel access) {
            if(access == ImageStoreNET.Developer.Security.IVAccessLevel.NoAccess)
                return true;
            int right = DataFactory.Instance.GetDirectUserRights(Id, DataFactory.Instance.ISecurity.CurrentUser());
            switch (access) {
                case ImageStoreNET.Developer.Security.IVAccessLevel.ReadAccess:
                    return (right & (int)DatabaseValues.READRIGHTS) == (int)DatabaseValues.READRIGHTS;
                default:
                    return false;
             }
        }
        #endregion
    }
}
