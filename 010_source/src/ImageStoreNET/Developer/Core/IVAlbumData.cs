/*
 * Wraps one stored album so it can be browsed as a directory in a unified file system. Its
 * identity and display fields are read from the underlying album on first access and cached, and
 * each cache uses a sentinel value to mean "not loaded yet". Browsing goes down through child
 * albums, and the album's images come back as file handlers. Every create, rename, move or delete
 * call throws. It can also build a query-string link that reopens the tree at this album, and it
 * can check the current user's direct rights on the album.
 */
using System;
using System.Collections;
using EPiServer.FileSystem.Handler;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.WebControls;
using ImageStoreNET.Developer.Security;
using System.Text;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// Directory handler backed by one album; most instances are built from albums the data factory
	/// has already loaded.
	/// </summary>
	public class IVAlbumData : IDirectoryHandler
	{
		private Album _album; 
		private int _id;
		private string _name;
		private string _description;
		/// <summary>
		/// Starts at -1 rather than 0 because an album can really hold zero images; with 0 as the
		/// sentinel, an empty album would be read again on every access.
		/// </summary>
		private int _nrOfFiles = -1;
		private int _parentAlbumId;
		private IVAlbumData _parentAlbum;
		private int _indent;
		private string _path;

        private IVMetaDataCollection _metaData;

		/// <summary>
		/// Albums created without a depth, such as those from GetDirectories, get an indent of 0.
		/// </summary>
		internal IVAlbumData(Album album) : this(album, 0)
		{
		}

		internal IVAlbumData(Album album, int indent)
		{
			// Every later property reads through _album, so a null album is rejected here rather
			// than at first use.
			if (album == null)
			{
				throw new NullReferenceException("Parameter album can not be null");
			} 
			else 
			{
				this._album = album;
				this._indent = indent;
			}
		}
        /// <summary>
        /// Loads the album as the system user, asking for View rights. When nothing comes back it
        /// throws IVAlbumNotFoundException, so an instance always has an album behind it. The
        /// indent stays 0.
        /// </summary>
        internal IVAlbumData(int albumId)
		{
            Album album = 
                DataFactory.Instance.GetAlbum(albumId, DataFactory.Instance.SystemUser, EffectiveAlbumRights.View, true);

            if (album == null)
            {
                throw new IVAlbumNotFoundException( string.Format("Album with id {0} was not found", albumId) );
            }
            this._album = album;
		}

		public int Id
		{
			get
			{
				// A cached value of 0 counts as "not loaded", so an album whose id really is 0 is
				// read from _album on every call.
				if (this._id == 0)
				{
					this._id = this._album.Id;
				}

				return this._id;
			}

		}
		public string Name
		{
			get
			{
				if (this._name == null)
				{
					this._name = this._album.TranslatedName ;
				}

				return this._name;
			}

		}
		public string Description
		{
			get
			{
				if (this._description == null)
				{
					this._description = this._album.Description;
				}

				return this._description;
			}

		}
		public int NrOfFiles
		{
			get
			{
				if (_nrOfFiles == -1)
				{
					this._nrOfFiles = this._album.NrOfImages;
				}

				return this._nrOfFiles;
			}
		}
		public int ParentAlbumId
		{
			get
			{
				// Same 0-sentinel caching as Id; a root album whose parent id is 0 re-reads it on
				// each call.
				if (this._parentAlbumId == 0)
				{
					this._parentAlbumId = this._album.ParentAlbumId;
				}

				return this._parentAlbumId;
			}

		}

		public IVAlbumData ParentAlbum
		{
			get
			{
				if (this._parentAlbum == null)
				{
					// The parent is wrapped through the album constructor. When _album.ParentAlbum
					// is null, that constructor throws instead of this property returning null.
					this._parentAlbum = new IVAlbumData(this._album.ParentAlbum);
				}
				return this._parentAlbum;
			}
		}

		public int Indent
		{
			get
			{
				return this._indent;
			}
		} 
		public string Path
		{
			get
			{
				if (this._path == null)
				{
					this._path = this._album.AlbumTranslatedPath;
				}

				return this._path;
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

        /// <summary>
        /// Rebuilds the current request's query string and drops the open-album key, compared
        /// without regard to case, then appends that key with this album's Id. For example, with
        /// "?a=1&amp;_ivopenalbum=5" and Id 7, the result is "?a=1&amp;_ivopenalbum=7". A key with
        /// several values emits one pair per value.
        /// </summary>
        public string LinkURL
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                bool first = true;

                if (System.Web.HttpContext.Current.Request.QueryString.AllKeys != null)
                {
                    for (int i=0; i < System.Web.HttpContext.Current.Request.QueryString.AllKeys.Length; i++)
                    {
                        if (System.Web.HttpContext.Current.Request.QueryString.AllKeys[i] != null &&
                            !System.Web.HttpContext.Current.Request.QueryString.AllKeys[i].ToLower().Equals(IVAlbumTreeData.OPEN_ALBUM.ToLower()))
                        {
                            string[] vals = System.Web.HttpContext.Current.Request.QueryString.GetValues(System.Web.HttpContext.Current.Request.QueryString.AllKeys[i]);
                            if (vals != null)
                            {
                                for (int j = 0; j < vals.Length; j++)
                                {
                                    string val = vals[j];
                                    // Only values that contain a double quote are URL-encoded; all
                                    // other values are copied exactly as they arrived.
                                    if (val.IndexOf("\"") > -1)
                                    {
                                        val = System.Web.HttpUtility.UrlEncode(val);
                                    }
                                    if (first)
                                    {
                                        sb.Append("?" + System.Web.HttpContext.Current.Request.QueryString.AllKeys[i] + "=" + val);
                                        first = false;
                                    }
                                    else
                                        sb.Append("&" + System.Web.HttpContext.Current.Request.QueryString.AllKeys[i] + "=" + val);
                                }
                            }
                        }
                    }
                }
                // If no other pair was written, first is still true, so the open-album pair opens
                // the string with "?", giving for example "?_ivopenalbum=7".
                sb.Append((first ? "?" : "&") + IVAlbumTreeData.OPEN_ALBUM + "=" + this.Id);

                return sb.ToString();
            }
        }

		/// <summary>
		/// Returns only the direct children, each wrapped with indent 0; deeper levels come from
		/// calling this again on each child.
		/// </summary>
		public IDirectoryHandler[] GetDirectories()
		{
			ArrayList directoryArray = new ArrayList();
			foreach(Album album in _album.ChildAlbums)
			{
				directoryArray.Add(new IVAlbumData(album));
			}
			return (IDirectoryHandler[]) directoryArray.ToArray(typeof(IDirectoryHandler));
		}

		public IFileHandler[] GetFiles()
		{
			ArrayList fileArray = new ArrayList();
			// Images are fetched as the system user for this album's id, and each result is
			// wrapped as an IVFileData.
			DataObjectList list = DataFactory.Instance.GetImages(_album.Id,ArchiveSearchOptions.Both,0, false, true, DataFactory.Instance.SystemUser,true);
			foreach(DataObject dataObject in list)
			{
				fileArray.Add(new IVFileData(dataObject));
			}
			return (IFileHandler[]) fileArray.ToArray(typeof(IFileHandler));
		}

		public void Delete()
		{
            // The mutating members below all throw ApplicationException, so callers must treat
            // this handler as read-only.
            throw new System.ApplicationException("ImageVault does not support delete with Unified File System");
		}

		public void Rename(string newName)
		{
            throw new System.ApplicationException("ImageVault does not support rename with Unified File System");
		}

		public void MoveTo(IDirectoryHandler dir)
		{
            throw new System.ApplicationException("ImageVault does not support move with Unified File System");
		}

		public IDirectoryHandler CreateSubdirectory(string name)
		{
            throw new System.ApplicationException("ImageVault does not support create with Unified File System");
		}

		public IFileHandler CreateFile(string name)
		{
            throw new System.ApplicationException("ImageVault does not support upload with Unified File System");
		}

        /// <summary>
        /// NoAccess always succeeds without a rights lookup. ReadAccess needs the View bit in the
        /// current user's direct rights on this album; for example, if View is bit 1 and rights is
        /// 3, the masked value equals View and the result is true. Any other level returns false.
        /// </summary>
        public bool QueryDistinctAccess( IVAccessLevel access)
        {
            if(access == IVAccessLevel.NoAccess)
                return true;

            int rights = DataFactory.Instance.GetDirectUserRights( Id, DataFactory.Instance.ISecurity.CurrentUser());
            switch (access)
            {
                case IVAccessLevel.ReadAccess:
                    {
                        return ( (rights & (int) EffectiveAlbumRights.View) == (int) EffectiveAlbumRights.View);
                    }

            }

            return false;
        }
    }
}
