using System;
using System.IO;
using System.Web;
using System.Security.Principal;
using System.ComponentModel;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer
{
	/// <summary>
	/// Provides functionality to get access to methods, properties and objects in ImageVault.
	/// </summary>
	public sealed class IVDataFactory
	{
		#region Private members

        /// <summary>
        /// Every On* method raises its event with a null sender because the events are static. When
        /// nothing is subscribed, nothing is raised.
        /// </summary>
        public static event IVDataEventHandler DeleteFileEvent;
        internal static void OnDeleteFileEvent(IVDataEventArgs e)
        {
            if (DeleteFileEvent != null)
                DeleteFileEvent(null, e);
        }

        public static event IVDataEventHandler UploadFileEvent;
        internal static void OnUploadFileEvent(IVDataEventArgs e)
        {
            if (UploadFileEvent != null)
                UploadFileEvent(null, e);
        }

        public static event IVDataEventHandler BeforeAddFileEvent;
        internal static void OnBeforeAddFileEvent(IVDataEventArgs e)
        {
            if (BeforeAddFileEvent != null)
                BeforeAddFileEvent(null, e);
        }

        public static event IVDataEventHandler AfterAddFileEvent;
        internal static void OnAfterAddFileEvent(IVDataEventArgs e)
        {
            if (AfterAddFileEvent != null)
                AfterAddFileEvent(null, e);
        }

        public static event IVDataEventHandler BeforeUpdateFileEvent;
        internal static void OnBeforeUpdateFileEvent(IVDataEventArgs e)
        {
            if (BeforeUpdateFileEvent != null)
                BeforeUpdateFileEvent(null, e);
        }

        public static event IVDataEventHandler AfterUpdateFileEvent;
        internal static void OnAfterUpdateFileEvent(IVDataEventArgs e)
        {
            if (AfterUpdateFileEvent != null)
                AfterUpdateFileEvent(null, e);
        }

        public static event IVDataEventHandler DeleteAlbumEvent;
        internal static void OnDeleteAlbumEvent(IVDataEventArgs e)
        {
            if (DeleteAlbumEvent != null)
                DeleteAlbumEvent(null, e);
        }

        public static event IVDataEventHandler NewAlbumEvent;
        internal static void OnNewAlbumEvent(IVDataEventArgs e)
        {
            if (NewAlbumEvent != null)
                NewAlbumEvent(null, e);
        }

        public static event IVDataEventHandler UpdateAlbumEvent;
        internal static void OnUpdateAlbumEvent(IVDataEventArgs e)
        {
            if (UpdateAlbumEvent != null)
                UpdateAlbumEvent(null, e);
        }

        public static event IVDataEventHandler BeforeInsertFile;
        internal static void OnBeforeInsertFile(IVDataEventArgs e)
        {
            if (BeforeInsertFile != null)
                BeforeInsertFile(null, e);
        }

        /// <summary>
        /// The conversion events use EventHandler with dedicated argument types instead of
        /// IVDataEventHandler.
        /// </summary>
        public static event EventHandler<IVBeforeConversionEventArgs> BeforeConversion;
        internal static void OnBeforeConversion(IVBeforeConversionEventArgs e)
        {
            if (BeforeConversion != null)
                BeforeConversion(null, e);
        }

        public static event EventHandler<IVAfterConversionEventArgs> AfterConversion;
        internal static void OnAfterConversion(IVAfterConversionEventArgs e)
        {
            if (AfterConversion != null)
                AfterConversion(null, e);
        }

		/// <summary>
		/// Private so the class is used only through its static members.
		/// </summary>
		private IVDataFactory()
		{
		}

		#endregion

		/// <summary>
		/// Gets the system user.
		/// </summary>
		/// <value>The system user.</value>
		public static CMS.Data.User SystemUser
		{
			get
			{
				return ImageStoreNET.Classes.Data.DataFactory.Instance.SystemUser;
			}
		}

		/// <summary>
		/// Gets the current user.
		/// </summary>
		/// <value>The current user.</value>
		public static ImageStoreNET.CMS.Data.User CurrentUser
		{
			get
			{
				return ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.CurrentUser();
			}
		}

		/// <summary>
		/// Gets the root album id.
		/// </summary>
		/// <value>The root album id.</value>
		public static int RootAlbumId
		{
			get
			{
				return ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.Id;
			}
		}

		/// <summary>
		/// Gets the archive album ID.
		/// </summary>
		/// <value>The archive album ID.</value>
        public static int ArchiveAlbumID
        {
            // The special albums have fixed negative ids, and positive ids are ordinary albums.
            get
            {
                return -2;
            }
        }

		/// <summary>
		/// Gets the personal album ID.
		/// </summary>
		/// <value>The personal album ID.</value>
		public static int PersonalAlbumID
		{
			get
			{
				return -4;
			}
		}

		/// <summary>
		/// Gets the upload album ID.
		/// </summary>
		/// <value>The upload album ID.</value>
		public static int UploadAlbumID
		{
			get
			{
                return -1;
			}
		}

		/// <summary>
		/// Gets the shopping album ID.
		/// </summary>
		/// <value>The shopping album ID.</value>
		public static int ShoppingAlbumID
		{
			get
			{
                return -3;
			}
		}
		#region Public methods

        /// <summary>
        /// Gets a list of all MetaData.
        /// </summary>
        /// <returns>An arrayList of IVMetaData objects.</returns>
		public static IVMetaDataCollection GetAllMetaData()
		{
			return new IVMetaDataCollection(DataFactory.Instance.MetaData);
		}
		/// <summary>
		/// Gets a list of all available categories
		/// </summary>
		/// <returns>arrayList of IVCategory objects</returns>
		public static IVCategoryCollection GetAllCategories()
		{
			return new IVCategoryCollection(DataFactory.Instance.Categories);
		}

		/// <summary>
		/// Creates a new album in ImageVault
		/// </summary>
		/// <param name="name">The name of the new album</param>
		/// <param name="parentAlbumId">The parent album id.</param>
		/// <param name="description">The description.</param>
		/// <returns>The album id of the new album</returns>
		public static int NewAlbum(string name, int parentAlbumId, string description)
		{
			// -1 and null leave size restriction, metadata, conversion formats and notify days at
			// their defaults.
			return NewAlbum(name, parentAlbumId, description, -1, null, null, -1);
		}

		/// <summary>
		/// Creates a new album in ImageVault
		/// </summary>
		/// <param name="name">The name of the new album</param>
		/// <param name="parentAlbumId">The parent album id.</param>
		/// <param name="description">The description.</param>
		/// <param name="fileSizeRestriction">The file size restriction.</param>
		/// <param name="mdCollection">The md collection.</param>
		/// <param name="cfCollection">The cf collection.</param>
		/// <returns>The album id of the new album</returns>
		public static int NewAlbum(string name, int parentAlbumId, string description, long fileSizeRestriction, IVMetaDataCollection mdCollection, IVConversionFormatCollection cfCollection)
		{
			return NewAlbum(name, parentAlbumId, description, fileSizeRestriction, mdCollection, cfCollection, -1);
		}

		/// <summary>
		/// Creates a new album in ImageVault
		/// </summary>
		/// <param name="name">The name of the new album</param>
		/// <param name="parentAlbumId">The parent album id.</param>
		/// <param name="description">The description.</param>
		/// <param name="fileSizeRestriction">The file size restriction.</param>
		/// <param name="mdCollection">The md collection.</param>
		/// <param name="cfCollection">The cf collection.</param>
		/// <param name="notifyDaysBeforeArchive">The notify days before archive.</param>
		/// <returns>The album id of the new album</returns>
		public static int NewAlbum(string name, int parentAlbumId, string description, long fileSizeRestriction, IVMetaDataCollection mdCollection, IVConversionFormatCollection cfCollection, int notifyDaysBeforeArchive)
		{
            // 0 is ignored for a new album, and the id comes back from SaveAlbum.
            int newAlbumId = SaveAlbum(true, 0, name, parentAlbumId, description, fileSizeRestriction, mdCollection, cfCollection, notifyDaysBeforeArchive);
            return newAlbumId;
		}

        /// <summary>
        /// Updates the album.
        /// </summary>
        /// <param name="albumId">The album id.</param>
        /// <param name="newName">The new name.</param>
		public static void UpdateAlbum(int albumId, string newName)
		{
			UpdateAlbum(albumId, newName, -1, null, -1, null, null, -1);
		}

        /// <summary>
        /// Updates the album.
        /// </summary>
        /// <param name="albumId">The album id.</param>
        /// <param name="newParentId">The new parent id.</param>
        /// <param name="newDescription">The new description.</param>
		public static void UpdateAlbum(int albumId, int newParentId, string newDescription)
		{
			UpdateAlbum(albumId, null, newParentId, newDescription, -1, null, null, -1);
		}

		/// <summary>
		/// Updates the album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="newfileSizeRestriction">The newfile size restriction.</param>
		public static void UpdateAlbum(int albumId, int newfileSizeRestriction)
		{
			// The int is widened to long. -1 leaves the restriction unchanged, and it is applied
			// only while size restriction is enabled.
			UpdateAlbum(albumId, null, -1, null, newfileSizeRestriction, null, null, -1);
		}

		/// <summary>
		/// Updates the album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="newMetaDataList">The new meta data list.</param>
		public static void UpdateAlbum(int albumId, IVMetaDataCollection newMetaDataList)
		{
			UpdateAlbum(albumId, null, -1, null, -1, newMetaDataList, null, -1);
		}

		/// <summary>
		/// Updates the album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="newMetaDataList">The new meta data list.</param>
		/// <param name="newNotifyDaysBeforeArchive">The new notify days before archive.</param>
		public static void UpdateAlbum(int albumId, IVMetaDataCollection newMetaDataList, int newNotifyDaysBeforeArchive)
		{
			// -1 for notify days keeps the current value.
			UpdateAlbum(albumId, null, -1, null, -1, newMetaDataList, null, newNotifyDaysBeforeArchive);
		}

		/// <summary>
		/// Updates the album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="newConversionFormatList">The new conversion format list.</param>
		public static void UpdateAlbum(int albumId, IVConversionFormatCollection newConversionFormatList)
		{
			UpdateAlbum(albumId, null, -1, null, -1, null, newConversionFormatList, -1);
		}

        /// <summary>
        /// Updates the album.
        /// </summary>
        /// <param name="albumId">The album id.</param>
        /// <param name="name">The name.</param>
        /// <param name="parentAlbumId">The parent album id.</param>
        /// <param name="description">The description.</param>
        /// <param name="newfileSizeRestriction">The newfile size restriction.</param>
        /// <param name="mdl">The md collection.</param>
		/// <param name="cflist">The cf collection.</param>
		/// <param name="notifyDaysBeforeArchive">The notify days before archive.</param>
        private static void UpdateAlbum(int albumId,
            string name,
            int parentAlbumId,
            string description,
            long newfileSizeRestriction,
            IVMetaDataCollection mdl,
			IVConversionFormatCollection cflist,
			int notifyDaysBeforeArchive)
        {
            SaveAlbum(false, albumId, name, parentAlbumId, description, newfileSizeRestriction, mdl, cflist, notifyDaysBeforeArchive);
        }

		/// <summary>
		/// Saves the album.
		/// </summary>
		/// <param name="newAlbum">if set to <c>true</c> [new album].</param>
		/// <param name="albumId">The album id.</param>
		/// <param name="name">The name.</param>
		/// <param name="parentAlbumId">The parent album id.</param>
		/// <param name="description">The description.</param>
		/// <param name="fileSizeRestriction">The file size restriction.</param>
		/// <param name="mdCollection">The md collection.</param>
		/// <param name="cfCollection">The cf collection.</param>
		/// <param name="notifyDaysBeforeArchive">The notify days before archive.</param>
		/// <returns>The id of the saved album.</returns>
        private static int SaveAlbum(bool newAlbum,
            int albumId,
            string name,
            int parentAlbumId,
            string description,
            long fileSizeRestriction,
            IVMetaDataCollection mdCollection,
			IVConversionFormatCollection cfCollection,
			int notifyDaysBeforeArchive)
        {
            Album album;
            if (newAlbum)
            {
                album = new Album(name, 0);
            }
            else
            {
                // The album is taken from the root's index.
                album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
                if (name != null)
                {
                    album.Name = name;
                }
            }
            // Across SaveAlbum, -1 (parent, size, notify days) and null (name, description,
            // collections) mean "keep the current value". A new album therefore keeps only what
            // its constructor sets.
            if (parentAlbumId != -1)
            {
                album.ParentAlbumId = parentAlbumId;
            }
            if (description != null)
            {
                album.Description = description;
            }
            if (mdCollection != null)
            {
                MetaDataList metaDataList = new MetaDataList();

                foreach (IVMetaData md in mdCollection)
                {
                    metaDataList.Add(md._metaData);
                }

                MetaDataTypeList tmpList = new MetaDataTypeList();
                // Working copy of the allowed types, which is shrunk as single-valued types are
                // used up.
                DataFactory.Instance.GetAvaliableMetaDataTypes(tmpList, 0);

                foreach (MetaData md in metaDataList)
                {
                    bool found = false;
                    for (int i = 0; i < tmpList.Count; i++)
                    {
                        // A metadata type whose MaxNrOfMetaData is 1 is removed from the working
                        // list on its first match, so a second entry of that type finds nothing
                        // and throws. For example, two values for one single-valued type fail on
                        // the second. Types with any other limit stay in the list and may repeat.
                        if (tmpList[i] != null && md.MetaDataType.MetaDataTypeId == tmpList[i].MetaDataTypeId)
                        {
                            if (tmpList[i].MaxNrOfMetaData == 1)
                                tmpList.RemoveAt(i);
                            found = true;
                            break;
                        }
                    }

                    // Every entry must match a type returned by GetAvaliableMetaDataTypes. The
                    // exception is thrown before album.MetaData is assigned, so the existing list
                    // is not replaced.
                    if (!found) throw new ApplicationException("The Metadata List contained invalid information");
                }

                album.MetaData = metaDataList;
            }

            // -1 means "leave unchanged". A value is applied only while EnableAlbumSizeRestriction
            // is on, so otherwise the request is silently ignored.
            if (fileSizeRestriction != -1 && DataFactory.Instance.EnableAlbumSizeRestriction)
            {
                album.FileSizeRestriction = fileSizeRestriction;

                // The parent is looked up after ParentAlbumId may have been changed above, so the
                // limit is checked against the new parent. Keep this after the parent assignment.
                Album parent = DataFactory.Instance.RootAlbum.GetIndexedAlbum(album.ParentAlbumId);
                // A child may not allow more than its parent. For example, parent 500 and
                // requested 800 give 0. A parent value of 0 or less skips the comparison.
                if (parent != null && parent.FileSizeRestriction > 0 && album.FileSizeRestriction > parent.FileSizeRestriction)
                {
                    album.FileSizeRestriction = 0;
                }
            }

			if(notifyDaysBeforeArchive != -1)
				album.NotifyDaysBeforeArchive = notifyDaysBeforeArchive;

			if(cfCollection != null)
			{
				ConversionFormatList cfList = new ConversionFormatList();

				foreach (IVConversionFormat cf in cfCollection)
				{
					cfList.Add(cf.GetConversionFormat());
				}

				// The supplied formats replace the whole list. An empty collection clears it,
				// while null leaves it untouched.
				album.ConversionFormats = cfList;
			}

            DataFactory.Instance.UpdateAlbum(album);
            // Id is read after UpdateAlbum because NewAlbum returns this value as the id of the
            // album just created.
            return album.Id;
        }

		/// <summary>
		/// Removes the specified album from ImageVault.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		public static void DeleteAlbum(int albumId)
		{
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

			// Unknown ids throw rather than return null, and the same holds for the other album
			// lookups below.
			if (album == null)
			{
				throw new IVAlbumNotFoundException(string.Format(
					"Album with id {0} was not found",
					albumId));
			}
			else
			{
				// Only empty albums can be deleted, and a non-empty one throws instead.
				if (DataFactory.Instance.IsAlbumEmpty(albumId))
				{
					bool ok = DataFactory.Instance.DeleteAlbum(albumId);

					if (ok != true)
						throw new ApplicationException("The specified album could not be found");
					else
					{
						// The event is raised only after the delete succeeded, so handlers never
						// see a failed delete.
						IVDataEventArgs vent = new IVDataEventArgs(albumId, IVDataEventArgs.IVEventTypes.DeleteAlbum);
						OnDeleteAlbumEvent(vent);
					}
				}
				else
				{
					throw new ApplicationException("The album is not empty");
				}
			}
		}

		/// <summary>
		/// Gets the data of the specified album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <returns>An IVAlbumData object.</returns>
		public static IVAlbumData GetAlbum(int albumId)
		{
			return GetAlbum(albumId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets the specified album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>An IVAlbumData object.</returns>
		public static IVAlbumData GetAlbum(int albumId, IVAccessLevel accessLevel)
		{
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

			if (album == null)
			{
				throw new IVAlbumNotFoundException(string.Format(
					"Album with id {0} was not found",
					albumId));
			}

			IVAlbumData vAlbum = new IVAlbumData(album);

			// Existence is checked before access, so a missing album throws
			// IVAlbumNotFoundException even for a user without rights.
			if (!vAlbum.QueryDistinctAccess(accessLevel))
			{
				throw new IVAccessDeniedException(string.Format(
					"Access was denied to album with id {0}",
					albumId));
			}
			else
				return vAlbum;
		}

		/// <summary>
		/// Gets a list of all child albums with the specified album as the root.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <returns>A list of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetChildAlbums(int albumId)
		{
			return GetChildAlbums(albumId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets a list of all child albums with the specified album as the root.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>A list of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetChildAlbums(int albumId, IVAccessLevel accessLevel)
		{
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (album == null)
			{
				throw new IVAlbumNotFoundException(string.Format(
					"Album with id {0} was not found",
					albumId));
			}
			IVAlbumDataCollection albumData = new IVAlbumDataCollection(album.ChildAlbums);

			for (int i = 0; i < albumData.Count; i++)
			{
				// Step back after RemoveAt so the element that moved into index i is not skipped.
				if (!albumData[i].QueryDistinctAccess(accessLevel))
				{
					albumData.RemoveAt(i);
					i--;
				}
			}
			return albumData;
		}

		/// <summary>
		/// Gets a list of all child albums with the specified album as the root.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <returns>A list of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId)
		{
			return GetCompleteAlbumTree(albumId, -1, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets the complete album tree.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="nrOfLevels">The nr of levels.</param>
		/// <returns>An arrayList of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels)
		{
			return GetCompleteAlbumTree(albumId, nrOfLevels, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets the complete album tree.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="nrOfLevels">The nr of levels.</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>An arrayList of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels, IVAccessLevel accessLevel)
		{
			// Stays empty when the root is unreadable.
			IVAlbumDataCollection collection = new IVAlbumDataCollection();
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (album == null)
			{
				throw new IVAlbumNotFoundException(string.Format(
					"Album with id {0} was not found",
					albumId));
			}

			IVAlbumData vAlbumData = new IVAlbumData(album, 0);

			int rootLevel = album.Level;
            // Only ReadAccess is tested, whatever accessLevel says unless it is IgnoreAccess. An
            // unreadable root yields an empty collection rather than an exception.
            if (accessLevel != IVAccessLevel.IgnoreAccess && !vAlbumData.QueryDistinctAccess(IVAccessLevel.ReadAccess))
				return collection;


			collection.Add(vAlbumData);

            // An empty path with ignorePath true expands every readable album down to nrOfLevels.
            PopulateAlbumList(album, collection, new Se.AlteTec.IntList(), true, rootLevel, nrOfLevels, accessLevel);
			return collection;
		}

		/// <summary>
		/// Gets the album tree.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="openAlbum">The open album.</param>
		/// <returns>An arrayList of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum)
		{
			return GetAlbumTree(albumId, openAlbum, -1);
		}

		/// <summary>
		/// Gets the album tree.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="openAlbum">The open album.</param>
		/// <param name="nrOfLevels">The nr of levels.</param>
		/// <returns>An arrayList of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels)
		{
			return GetAlbumTree(albumId, openAlbum, nrOfLevels, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets the album tree.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="openAlbum">The open album.</param>
		/// <param name="nrOfLevels">The nr of levels.</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>An arrayList of IVAlbumData objects.</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels, IVAccessLevel accessLevel)
		{
			IVAlbumDataCollection collection = new IVAlbumDataCollection();
			Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (album == null)
			{
				throw new IVAlbumNotFoundException(string.Format(
					"Album with id {0} was not found",
					albumId));
			}

			IVAlbumData vAlbumData = new IVAlbumData(album, 0);

			int rootLevel = album.Level;
            if (accessLevel != IVAccessLevel.IgnoreAccess && !vAlbumData.QueryDistinctAccess(IVAccessLevel.ReadAccess))
				return collection;

            // Stays empty when openAlbum is 0 or less, so only the root's children are listed.
            Se.AlteTec.IntList path = new Se.AlteTec.IntList();
			if(openAlbum > 0)
			{
				Album currAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(openAlbum);
				// Walks upward from openAlbum, collecting ids but excluding albumId itself. The
				// last entry is therefore the child of albumId on the way to openAlbum, and
				// earlier entries are deeper.
				while(currAlbum != null && currAlbum.Id != albumId)
				{
					path.Add(currAlbum.Id);
					currAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(currAlbum.ParentAlbumId);
				}
			}

			collection.Add(vAlbumData);

			// A limit of 0 returns only the root, whereas in PopulateAlbumList 0 means unlimited.
			// This check keeps the two meanings apart.
			if(nrOfLevels==0) return collection;

			PopulateAlbumList(album, collection, path, false, rootLevel, nrOfLevels, accessLevel);

			return collection;
		}

        /// <summary>
        /// Populates the album list.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="albumDataCollection">The album data collection.</param>
        /// <param name="selectedPath">The selected path.</param>
        /// <param name="ignorePath">if set to <c>true</c> [ignore path].</param>
        /// <param name="rootLevel">The root level.</param>
        /// <param name="nrOfLevels">The nr of levels.</param>
        /// <param name="accessLevel">The access level.</param>
        private static void PopulateAlbumList(
            Album parent, 
            IVAlbumDataCollection albumDataCollection,
            Se.AlteTec.IntList selectedPath,
            bool ignorePath,
            int rootLevel, 
            int nrOfLevels, 
            IVAccessLevel accessLevel)
        {
            foreach (Album album in parent.ChildAlbums)
            {
                // Depth is relative to the tree's root. For example, root at Level 2 and a
                // grandchild at Level 4 give 2. With nrOfLevels 1, that grandchild stops the walk.
                int recLevel = album.Level - rootLevel;
                // A limit of 0 or less means no limit, which is why the overloads pass -1.
                if (nrOfLevels > 0 && recLevel > nrOfLevels)
                    return;

                IVAlbumData data = new IVAlbumData(album, recLevel);

                // Only ReadAccess is ever tested here. The caller's accessLevel matters only in
                // whether it is IgnoreAccess. An unreadable album is neither listed nor descended
                // into.
                if (accessLevel == IVAccessLevel.IgnoreAccess || data.QueryDistinctAccess(IVAccessLevel.ReadAccess))
                {
                    // The album is added before its children are visited, so the collection is
                    // depth-first with each album directly followed by its descendants. Without
                    // ignorePath, only the album matching the last path entry is expanded, and
                    // that entry is dropped for the next level.
                    albumDataCollection.Add(data);

                    // Subalbum candidate. Should we continue?

                    if (ignorePath || (selectedPath.Count > 0 && data.Id == selectedPath[selectedPath.Count - 1]))
                    {
                        // Populate children only if access rules allows current user view it

                        PopulateAlbumList(album, albumDataCollection, new Se.AlteTec.IntList(selectedPath, 0, selectedPath.Count - 1),
                            ignorePath, rootLevel, nrOfLevels, accessLevel);
                    }
                }
            }
        }


		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="fileId">The file id.</param>
		public static void DeleteFile(int fileId)
		{
			DeleteFile(fileId, false);
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="fileId">The file id.</param>
		/// <param name="forceDelete">if set to <c>true</c> deletes with no care given to any external links.</param>
		public static void DeleteFile(int fileId, bool forceDelete)
		{
			// forceDelete skips the in-use check entirely.
			if (!forceDelete && DataFactory.Instance.IsDataObjectInUse(fileId))
			{
				throw new ApplicationException("The specified file is in use");
			}
			else
			{
				bool ok = DataFactory.Instance.DeleteDataObject(fileId);

				// A false result covers both a missing file and an aborted delete.
				if (ok != true)
					throw new ApplicationException("The specified file could not be found in the database, or the operation was aborted");
			}
		}

		/// <summary>
		/// Adds a file from the standard upload path to the specified album. Please note that
		/// when using this method it will change the file name and not use the original file name.
		/// </summary>
		/// <param name="addUser">The add user.</param>
		/// <param name="file">The posted file to be uploaded.</param>
		public static int UploadFile(CMS.Data.User addUser, HttpPostedFile file)
		{
			Rights effectiveRights =
				ImageStoreNET.Classes.Data.DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, addUser);

			// Checked before anything is written to disk, so a refused user leaves no temporary
			// file.
			if (effectiveRights.Value == 0)
			{
				throw new IVAccessDeniedException("User does not have upload rights");
			}

			//		Save the associated file in the upload folder
			FileInfo fi = new FileInfo(file.FileName);
			// FileInfo.Name keeps only the last path segment. This matters when the client sends a
			// full path as the posted file name.
			string uploadedFileName = fi.Name;

			// Save temporary file to file system
			FileInfo uploadedFile = DataFactory.Instance.GetUploadFile(addUser, null, file.FileName);
			// The file is saved under the path GetUploadFile returns. The client's name travels
			// separately to FinalizeUpload.
			file.SaveAs(uploadedFile.FullName);

			//		Associate all added file(s) with their matching data objects
			//		and bring them up to date with the data stored in the database
			int id = DataFactory.Instance.FinalizeUpload(uploadedFile, addUser.Name, uploadedFileName);
			return id;
		}

		/// <summary>
		/// Adds a file from the standard upload path to the specified album. Please note that
		/// when using this method it will change the file name and not use the original file name.
		/// </summary>
		/// <param name="file">File object containing a reference to the file to be uploaded.</param>
		/// <param name="addUser">The add user.</param>
		public static int UploadFile(CMS.Data.User addUser, FileInfo file)
		{
			Rights effectiveRights =
				ImageStoreNET.Classes.Data.DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, addUser);

			if (effectiveRights.Value == 0)
			{
				throw new IVAccessDeniedException("User does not have upload rights");
			}

			// The file is handed over where it is, without first being copied into the upload
			// folder.
			int id = DataFactory.Instance.FinalizeUpload(file, addUser.Name, file.Name);
			return id;
		}

		/// <summary>
		/// Updates the file.
		/// </summary>
		/// <param name="fileID">The file id.</param>
		/// <param name="targetAlbumID">The target album id.</param>
		/// <param name="metaData">The meta data.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="user">The user.</param>
		public static void UpdateFile(int fileID, int targetAlbumID, IVMetaDataCollection metaData, IVCategoryCollection categories, CMS.Data.User user)
		{
			// Loaded with IgnoreAccess, so the rights checks below, made for the supplied user,
			// decide what is allowed.
			IVFileData file = GetFile(fileID, IVAccessLevel.IgnoreAccess);

			if (file == null)
			{
				throw new IVFileNotFoundException("A file with the supplied ID could not be found");
			}

			// Rights are evaluated for the user looked up by name, not for the object passed in.
			CMS.Data.User cmsuser = DataFactory.Instance.ISecurity.GetUser(user.Name);
			Rights rights;
			int directUserRights;


			// If the source and target albums differs then check if user has rights to move file.

			if (file.AlbumId != targetAlbumID)
			{
				// Leaving the upload album is governed by the user's effective upload right, not
				// by direct rights on that album.
				if (file.AlbumId == UploadAlbumID)
				{
					rights =
						DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, cmsuser);

					if (rights.Value == 0)
					{
						throw new IVAccessDeniedException("User does not have rights to move from the current album");
					}
				}
				else
				{
					directUserRights = DataFactory.Instance.GetDirectUserRights(file.AlbumId, cmsuser);

					// Moving needs bit value 2 of the direct rights on both the source and the
					// target album.
					if ((directUserRights & 2) == 0)
					{
						throw new IVAccessDeniedException("User does not have rights to move from the current album");
					}
				}

				directUserRights = DataFactory.Instance.GetDirectUserRights(targetAlbumID, cmsuser);
				if ((directUserRights & 2) == 0)
				{
					throw new IVAccessDeniedException("User does not have rights to move to the requested album");
				}
			}

			// This change-data check on the target runs whether or not the file moves.
			directUserRights = DataFactory.Instance.GetDirectUserRights(targetAlbumID, cmsuser);

			if ((directUserRights & 4) == 0)
			{
				throw new IVAccessDeniedException("User does not have rights to change data in this album");
			}

			// IgnoreAccess here because the rights on the target were already checked for the
			// user.
			IVAlbumData album = GetAlbum(targetAlbumID, IVAccessLevel.IgnoreAccess);
			IVMetaDataCollection metaDataList = album.MetaData;

			// Check if mandatory MetaData is set.
			foreach (IVMetaData tmpMetaData in metaDataList)
			{
				if (tmpMetaData.IsMandatory)
				{
					IVMetaData metaDataUsage = metaData.GetByID(tmpMetaData.Id);

					if (metaDataUsage == null)
					{
						throw new ArgumentException("Mandatory metadata was not supplied", "metaData");
					}
					else				
					{
						// A value of only whitespace counts as missing.
						if (metaDataUsage.Value == null || metaDataUsage.Value.Trim().Length == 0)
						{
							throw new ArgumentException("Mandatory metadata must have a value", "metaData");
						}
					}
				}
			}

			// Categories are required unless MandatoryCategoriesDisabled is set. null and an empty
			// collection are treated alike.
			if(categories == null || categories.Count < 1)
			{
                if (!DataFactory.MandatoryCategoriesDisabled)
                {
					throw new ArgumentException("No categories was supplied", "categories");
                }
			}

			DataFactory.Instance.UpdateImage(fileID, targetAlbumID, metaData, categories);
		}

		/// <summary>
		/// Gets the specified file.
		/// </summary>
		/// <param name="fileId">The file id.</param>
		/// <returns>An IVFileData object.</returns>
		public static IVFileData GetFile(int fileId)
		{
			return GetFile(fileId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets the file.
		/// </summary>
		/// <param name="fileId">The file id.</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>An IVFileData object.</returns>
		public static IVFileData GetFile(int fileId, IVAccessLevel accessLevel)
		{
			CMS.Data.User user;

			// IgnoreAccess works by switching to the system user, who bypasses the read check
			// below.
			if (accessLevel == IVAccessLevel.IgnoreAccess)
			{
				user = SystemUser;
			}
			else
			{
				user = CurrentUser;
			}

			DataObject dataObject;
			DataFactory.Instance.GetDataObject(fileId, out dataObject);

			if (dataObject == null)
			{
				throw new IVFileNotFoundException(string.Format(
					"File with id {0} was not found",
					fileId));
			}
			else
			{
				IVFileData ivImage = new IVFileData(dataObject);

				// The system user always passes. This also holds for a current user whose name
				// equals the system user's.
				if (user.Name != SystemUser.Name && !ivImage.QueryDistinctAccess(IVAccessLevel.ReadAccess))
				{
					throw new IVAccessDeniedException(string.Format(
						"Access was denied to file with id {0}", fileId));
				}
				else
					return ivImage;
			}
		}

		/// <summary>
		/// Gets a list of all files in the given album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection GetFiles(int albumId, bool recursive)
		{
			// Or is passed as the neutral condition because no categories are given.
			return FindFilesWithCriteria(albumId, null,  null, IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Gets a list of all files in the given album.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection GetFiles(int albumId, bool recursive, IVAccessLevel accessLevel)
		{
			return FindFilesWithCriteria(albumId, null,  null, IVSearchConditions.Or, null, recursive, accessLevel);
		}

		/// <summary>
		/// Finds the files.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="searchQuery">The search query.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive)
		{
			return FindFilesWithCriteria(albumId, searchQuery,  null, IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Finds the files.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="searchQuery">The search query.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive, IVAccessLevel accessLevel)
		{
			return FindFilesWithCriteria(albumId, searchQuery,  null, IVSearchConditions.Or, null, recursive, accessLevel);
		}

		/// <summary>
		/// Finds the files with criteria.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="searchQuery">The search query.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="categorySearchCondition">The category search condition.</param>
		/// <param name="metaData">The meta data.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection FindFilesWithCriteria(int albumId,
			string searchQuery,
			IVCategoryCollection categories,
			IVSearchConditions categorySearchCondition,
			IVMetaDataCollection metaData,
			bool recursive)
		{
			return FindFilesWithCriteria(albumId,
				searchQuery,
				categories,
				categorySearchCondition,
				metaData,
				recursive,
				IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Finds the files with criteria.
		/// </summary>
		/// <param name="albumId">The album id.</param>
		/// <param name="searchQuery">The search query.</param>
		/// <param name="categories">The categories.</param>
		/// <param name="categorySearchCondition">The category search condition.</param>
		/// <param name="metaData">The meta data.</param>
		/// <param name="recursive">if set to <c>true</c> [recursive].</param>
		/// <param name="accessLevel">The access level.</param>
		/// <returns>A list of IVImage objects.</returns>
		public static IVFileDataCollection FindFilesWithCriteria(int albumId,
			string searchQuery,
			IVCategoryCollection categories,
			IVSearchConditions categorySearchCondition,
			IVMetaDataCollection metaData,
			bool recursive,
			IVAccessLevel accessLevel)
		{
			CMS.Data.User user;
			ImageStoreNET.Classes.Data.SearchConditions categorySearch = ImageStoreNET.Classes.Data.SearchConditions.Or;

			// IgnoreAccess searches as the system user, and every other level searches as the
			// current user.
			if (accessLevel == IVAccessLevel.IgnoreAccess)
			{
				user = DataFactory.Instance.SystemUser;
			}
			else
			{
				user = CurrentUser;				
			}

			// Any other value, including Or, keeps the Or default.
			if(categorySearchCondition == IVSearchConditions.And)
			{
				categorySearch = ImageStoreNET.Classes.Data.SearchConditions.And;
			}
			else if(categorySearchCondition == IVSearchConditions.StartsWith)
			{
				categorySearch = ImageStoreNET.Classes.Data.SearchConditions.StartsWith;
			}
			else if(categorySearchCondition == IVSearchConditions.EndsWith)
			{
				categorySearch = ImageStoreNET.Classes.Data.SearchConditions.EndsWith;
			}
			else if(categorySearchCondition == IVSearchConditions.Like)
			{
				categorySearch = ImageStoreNET.Classes.Data.SearchConditions.Like;
			}

            DataObjectList images = null;
            // Only real albums (positive ids), the upload album (-1) and the personal album are
            // searched. The archive album, the shopping album and 0 give an empty result rather
            // than an error.
            if (albumId > 0 || albumId == -1 || albumId == PersonalAlbumID)
            {
                images =
                    DataFactory.Instance.GetImages(
                        albumId,
                        ImageStoreNET.Classes.Data.ArchiveSearchOptions.NotArchived,
                        searchQuery,
                        categories,
                        categorySearch,
                        metaData,
                        null,
                        null,
                        ImageStoreNET.Classes.Data.AddedBySearchOptions.Invalid,
                        false,
                        false,
                        string.Empty,
                        user,
                        recursive);
            }

            // Callers always receive a collection and never null.
            if (images == null)
            {
                images = new DataObjectList();
            }

			return new IVFileDataCollection(images);
		}

		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <returns>An CMS.Data.User object.</returns>
		public static ImageStoreNET.CMS.Data.User GetUser(string username)
		{
			// Security lookups are delegated to the configured ISecurity.
			return DataFactory.Instance.ISecurity.GetUser(username);
		}

		/// <summary>
		/// Gets the user.
		/// </summary>
		/// <param name="principal">The principal.</param>
		/// <returns>An CMS.Data.User object.</returns>
		public static ImageStoreNET.CMS.Data.User GetUser(IPrincipal principal)
		{
			return DataFactory.Instance.ISecurity.GetUser(principal);
		}
		#endregion
	}
}
