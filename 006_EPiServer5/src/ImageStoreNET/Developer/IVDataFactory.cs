using System;
using System.Collections.Generic;

using ImageStoreNET;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Developer.Filters;
using ImageStoreNET.Classes.Data;

using Se.AlteTec;

namespace ImageStoreNET.Developer
{
    /// <summary>
    /// The central class in the ImageVault Data API
    /// </summary>
    public sealed class IVDataFactory
    {   
        # region Events
        /// <summary>
        /// Raised before when a file getting deleted from the database and/or filestore.
        /// The IVDataEventArgs contains information about the items getting deleted.
        /// </summary>
        public static event IVDataEventHandler DeleteFileEvent;

        /// <summary>
        /// These events are static, so handlers get null as the sender and all information travels
        /// in the event args. A static event keeps every subscribed handler alive for the lifetime
        /// of the application domain.
        /// </summary>
        internal static void OnDeleteFileEvent(IVDataEventArgs e)
        {
            if (DeleteFileEvent != null) DeleteFileEvent(null, e);
        }

        /// <summary>
        /// Raised when a file gets inserted into the database and filestore. The
        /// IVDataEventArgs contain info on fileData.
        /// </summary>
        public static event IVDataEventHandler UploadFileEvent;

        internal static void OnUploadFileEvent(IVDataEventArgs e)
        {
            if (UploadFileEvent != null) UploadFileEvent(null, e);
        }
        /// <summary>
        /// Raised before a file is added into the database and filestore. The
        /// IVDataEventArgs contain info on fileData.
        /// </summary>
        public static event IVDataEventHandler BeforeAddFileEvent;

        internal static void OnBeforeAddFileEvent(IVDataEventArgs e)
        {
            if (BeforeAddFileEvent != null) BeforeAddFileEvent(null, e);
        }

        /// <summary>
        /// Raised after a file is added into the database and filestore. The
        /// IVDataEventArgs contain info on fileData.
        /// </summary>
        public static event IVDataEventHandler AfterAddFileEvent;

        internal static void OnAfterAddFileEvent(IVDataEventArgs e)
        {
            if (AfterAddFileEvent != null) AfterAddFileEvent(null, e);
        }

        /// <summary>
        /// Raised before an existing file is edited in the database and filestore. The
        /// IVDataEventArgs contain info on fileData.
        /// </summary>
        public static event IVDataEventHandler BeforeUpdateFileEvent;

        internal static void OnBeforeUpdateFileEvent(IVDataEventArgs e)
        {
            if (BeforeUpdateFileEvent != null) BeforeUpdateFileEvent(null, e);
        }

        /// <summary>
        /// Raised after an existing file is edited in the database and filestore. The
        /// IVDataEventArgs contain info on fileData.
        /// </summary>
        public static event IVDataEventHandler AfterUpdateFileEvent;

        internal static void OnAfterUpdateFileEvent(IVDataEventArgs e)
        {
            if (AfterUpdateFileEvent != null) AfterUpdateFileEvent(null, e);
        }

        /// <summary>
        /// Raised before an album is deleted from the database.
        /// The IVDataEventArgs contain the album ID.
        /// </summary>
        public static event IVDataEventHandler DeleteAlbumEvent;

        internal static void OnDeleteAlbumEvent(IVDataEventArgs e)
        {
            if (DeleteAlbumEvent != null) DeleteAlbumEvent(null, e);
        }

        /// <summary>
        /// Raised when an album is created. The event args contains information
        /// about the newly created album.
        /// </summary>
        public static event IVDataEventHandler NewAlbumEvent;

        internal static void OnNewAlbumEvent(IVDataEventArgs e)
        {
            if (NewAlbumEvent != null) NewAlbumEvent(null, e);
        }

        /// <summary>
        /// Raised when an album is updated.
        /// the IVDataEventArgs contain info about the updated album/images.
        /// </summary>
        public static event IVDataEventHandler UpdateAlbumEvent;

        internal static void OnUpdateAlbumEvent(IVDataEventArgs e)
        {
            if (UpdateAlbumEvent != null) UpdateAlbumEvent(null, e);
        }

        /// <summary>
        /// Raised before an image is About to be inserted in the database
        /// </summary>
        public static event IVDataEventHandler BeforeInsertFile;

        internal static void OnBeforeInsertFile(IVDataEventArgs e)
        {
            if (BeforeInsertFile != null) BeforeInsertFile(null, e);
        }

        /// <summary>
        /// Called before an image get resized by the resize component, Inbuilt
        /// or external
        /// </summary>
        public static event EventHandler<IVBeforeConversionEventArgs> BeforeConversion;

        internal static void OnBeforeConversion(IVBeforeConversionEventArgs e)
        {
            if (BeforeConversion != null)
                BeforeConversion(null, e);
        }

        /// <summary>
        /// Called after an image has been resized by the external/build in image converter
        /// </summary>
        public static event EventHandler<IVAfterConversionEventArgs> AfterConversion;

        internal static void OnAfterConversion(IVAfterConversionEventArgs e)
        {
            if (AfterConversion != null)
                AfterConversion(null, e);
        }

        # endregion // Events

        # region Constructors
        /// <summary>
        /// Declared private since all methods are static
        /// </summary>
        IVDataFactory()
        {
        }

        # endregion // Constructors

        # region Properties

        /// <summary>
        /// Gets a reference to the SystemUser
        /// </summary>
        public static User SystemUser
        {
            get
            {
                return global::ImageStoreNET.Classes.Data.DataFactory.Instance.SystemUser;
            }
        }

        /// <summary>
        /// Gets the current user, use for example, to check for write rights before
        /// moving, uploading or renaming images and albums.
        /// </summary>
        public static User CurrentUser
        {
            get
            {
                // Resolved on every read, so it follows whichever user the security layer reports
                // at that moment.
                return global::ImageStoreNET.Classes.Data.DataFactory.Instance.ISecurity.CurrentUser();
            }
        }

        /// <summary>
        /// Gets the root album ID
        /// </summary>
        public static int RootAlbumId
        {
            get
            {
                return DataFactory.Instance.RootAlbum.Id;
            }
        }

        /// <summary>
        /// Gets the predefined archive album ID.
        /// Images that are sent to the archive get moved to this album
        /// </summary>
        public static int ArchiveAlbumID
        {
            get
            {
                // Predefined albums use fixed negative ids: upload -1, archive -2, shopping -3,
                // personal -4. FindFilesWithCriteria searches only the upload and personal ones
                // among these.
                return -2;
            }
        }
        /// <summary>
        /// Gets the predefined personal albums ID.
        /// Users have private albums in this album
        /// </summary>
        public static int PersonalAlbumID
        {
            get
            {
                return -4;
            }
        }

        /// <summary>
        /// Gets the predefined upload album ID.
        /// Images that are uploaded are stored intermediately in this album before they
        /// are inserted into the database.
        /// </summary>
        public static int UploadAlbumID
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// Gets the predefined shopping album ID.
        /// Empty shopping albums are stored in this album by ImageShop.
        /// </summary>
        public static int ShoppingAlbumID
        {
            get
            {
                return -3;
            }
        }

        #endregion

        /// <summary>
        /// Gets all the available metadata
        /// </summary>
        /// <returns>An IVMetaDataCollection object containing all the available
        /// meta data (derived from the IVMetaData)</returns>
        public static IVMetaDataCollection GetAllMetaData()
        {
            return new IVMetaDataCollection(
                DataFactory.Instance.MetaData
                );
        }

        /// <summary>
        /// Gets all the defined top level categories.
        /// </summary>
        /// <returns>An IVCategoryCollection of all the defined top level categories</returns>
        public static IVCategoryCollection GetAllCategories()
        {
            return new IVCategoryCollection(
                DataFactory.Instance.Categories
                );
        }

        /// <summary>
        /// Creates a new Album with default settings.
        /// </summary>
        /// <param name="name">The name of the new album</param>
        /// <param name="parentAlbumId">The id of the parent album</param>
        /// <param name="description">The description of the new album</param>
        /// <returns>The Id of the new album</returns>
        public static int NewAlbum(string name, int parentAlbumId, string description)
        {
            // -1 for the size restriction and for notify days, and null for both collections, mean
            // nothing beyond the defaults is assigned.
            return NewAlbum(name, parentAlbumId, description, -1, null, null, -1);
        }

        /// <summary>
        /// Creates a new Album.
        /// </summary>
        /// <param name="name">The name of the new album</param>
        /// <param name="parentAlbumId">The id of the parent album</param>
        /// <param name="description">The description of the new album</param>
        /// <param name="fileSizeRestriction">The fileSizeRestriction of the new album. -1 means 
        /// default behaviour. 0 means no restriction</param>
        /// <param name="mdCollection">A IVMetaDataCollection that contains metadata
        /// to be assigned to the new album</param>
        /// <param name="cfCollection">A IVConversionFormatCollection that contains converison
        /// formats to be assigned to the new album only</param>
        /// <returns>The Id of the new album</returns>
        public static int NewAlbum(string name, int parentAlbumId, string description, long fileSizeRestriction, IVMetaDataCollection mdCollection,
            IVConversionFormatCollection cfCollection)
        {
            return NewAlbum(name, parentAlbumId, description, fileSizeRestriction, mdCollection, cfCollection, -1);
        }

        /// <summary>
        /// Creates a new Album.
        /// </summary>
        /// <param name="name">The name of the new album</param>
        /// <param name="parentAlbumId">The id of the parent album</param>
        /// <param name="description">The description of the new album</param>
        /// <param name="fileSizeRestriction">The fileSizeRestriction of the new album. -1 means 
        /// default behaviour. 0 means no restriction</param>
        /// <param name="mdCollection">A IVMetaDataCollection that contains metadata
        /// to be assigned to the new album</param>
        /// <param name="cfCollection">A IVConversionFormatCollection that contains converison
        /// formats to be assigned to the new album only</param>
        /// <param name="notifyDaysBeforeArchive">The number of days before archiving that the 
        /// initial notification is sent.</param>
        /// <returns>The Id of the new album</returns>
        public static int NewAlbum(string name, int parentAlbumId, string description, long fileSizeRestriction, IVMetaDataCollection mdCollection,
            IVConversionFormatCollection cfCollection, int notifyDaysBeforeArchive)
        {
            int albumId =
            SaveAlbum(true, 0, name, parentAlbumId, description, fileSizeRestriction, mdCollection, cfCollection, notifyDaysBeforeArchive);
            return albumId;
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newName">The new name of the album</param>
        public static void UpdateAlbum(int albumId, string newName)
        {
            // Every public overload funnels into one private UpdateAlbum, with -1 and null meaning
            // "leave unchanged", so only the given field is written.
            UpdateAlbum(albumId, newName, -1, null, -1, null, null, -1);
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newParentId">The Id of the new parent album</param>
        /// <param name="newDescription">A new description of the album.</param>
        public static void UpdateAlbum(int albumId, int newParentId, string newDescription)
        {
            UpdateAlbum(albumId, null, newParentId,
                  newDescription, -1, null, null, -1);
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newfileSizeRestriction">A new fileSizeRestriction of the album.</param>
        public static void UpdateAlbum(int albumId, int newfileSizeRestriction)
        {
            UpdateAlbum(albumId, null, -1,
                null, newfileSizeRestriction, null, null, -1);
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newMetaDataList">An IVMetaDataCollection that contains metadata
        /// to be assigned to the new album</param>
        public static void UpdateAlbum(int albumId, IVMetaDataCollection newMetaDataList)
        {
            UpdateAlbum(albumId, null, -1,
                null, -1, newMetaDataList, null, -1);
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newMetaDataList">An IVMetaDataCollection that contains metadata
        /// to be assigned to the new album</param>
        /// <param name="newNotifyDaysBeforeArchive">The number of days before archiving that the 
        /// initial notification is sent.</param>
        public static void UpdateAlbum(int albumId, IVMetaDataCollection newMetaDataList, int newNotifyDaysBeforeArchive)
        {
            UpdateAlbum(albumId, null, -1,
                null, -1, newMetaDataList, null, newNotifyDaysBeforeArchive);
        }
        
        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="newConversionFormatList">An IVConversionFormatCollection that contains conversion
        /// formats to be assigned to the new album</param>
        public static void UpdateAlbum(int albumId, IVConversionFormatCollection newConversionFormatList)
        {
            UpdateAlbum(albumId, null, -1,
                null, -1 ,null, newConversionFormatList, -1);
        }

        /// <summary>
        /// Updates an existing album
        /// </summary>
        /// <param name="name">The new name of the album</param>
        /// <param name="albumId">The id of the album to be updated</param>
        /// <param name="parentAlbumId">The Id of the new parent album</param>
        /// <param name="description">A new description of the album.</param>
        /// <param name="fileSizeRestriction">A new fileSizeRestriction of the album.</param>
        /// <param name="mdl">An IVMetaDataCollection that contains metadata
        /// to be assigned to the new album</param>
        /// <param name="cflist">An IVConversionFormatCollection that contains conversion
        /// formats to be assigned to the new album</param>
        /// <param name="notifyDaysBeforeArchive">The number of days before archiving that the 
        /// initial notification is sent.</param>
        private static void UpdateAlbum(int albumId, string name, int parentAlbumId, string description,
            long fileSizeRestriction, IVMetaDataCollection mdl, IVConversionFormatCollection cflist, int notifyDaysBeforeArchive)
        {
            SaveAlbum(false, albumId, name, parentAlbumId, description, fileSizeRestriction, mdl, cflist, notifyDaysBeforeArchive);
        }

        private static int SaveAlbum(bool newAlbum, int albumId, string name, int parentAlbumId, string description,
            long fileSizeRestriction, IVMetaDataCollection mdCollection, IVConversionFormatCollection cfCollection, int notifyDaysBeforeArchive)
        {
            global::ImageStoreNET.Classes.Data.Album album;
            // A new album starts from Album(name, 0) and albumId is ignored. An update edits the
            // album taken from RootAlbum's index, and a null name keeps the current name.
            if (newAlbum)
            {
                album = new global::ImageStoreNET.Classes.Data.Album(name, 0);
            }
            else
            {
                album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

                if (name != null)
                    album.Name = name;
            }

            // -1 is the "unchanged" marker, so UploadAlbumID, which is also -1, can never be set
            // as a parent through these methods. For a new album it leaves whatever parent the
            // Album constructor set.
            if (parentAlbumId != -1)
                album.ParentAlbumId = parentAlbumId;
            
            if (description != null)
                album.Description = description;

            // A null collection keeps the current metadata; any other collection, even an empty
            // one, replaces it entirely.
            if (mdCollection != null)
            {
                global::ImageStoreNET.Classes.Data.MetaDataList data = new global::ImageStoreNET.Classes.Data.MetaDataList();
                foreach(IVMetaData md in mdCollection)
                {
                    data.Add(md._metaData);
                }
                
                //Make sure there are no invalid metadata's in the list
                global::ImageStoreNET.Classes.Data.MetaDataTypeList mtList = new global::ImageStoreNET.Classes.Data.MetaDataTypeList();
                DataFactory.Instance.GetAvaliableMetaDataTypes(mtList, 0);

                // Each entry must match a type returned by GetAvaliableMetaDataTypes, otherwise
                // the call throws before album.MetaData is replaced. Types allowed only once are
                // removed from mtList on their first match, so a second entry of the same type
                // finds nothing and throws. Example: two values for a type with MaxNrOfMetaData 1
                // fail on the second one. Types with any other maximum can repeat, with no count
                // check.
                for (int i = 0; i < data.Count; i++)
                {
                    bool found = false;
                    for (int j = 0; j < mtList.Count; j++)
                    {
                        //Some meta data types must not have more than one selected value
                        //remove the ones that has already been selected
                        if (mtList[j] != null && data[i].MetaDataType.MetaDataTypeId == mtList[j].MetaDataTypeId)
                        {
                            if (mtList[j].MaxNrOfMetaData == 1)
                                mtList.RemoveAt(j);

                            found = true;

                            break;
                        }
                    }

                    if (found == false)
                        throw new ApplicationException("The Metadata List contained invalid information");
                }


                album.MetaData = data;
            }

            // -1 leaves the restriction untouched. When album size restriction is disabled, the
            // passed value is ignored as well.
            if (fileSizeRestriction != -1 && DataFactory.Instance.EnableAlbumSizeRestriction == true)
            {
                album.FileSizeRestriction = fileSizeRestriction;

                // The parent is looked up after ParentAlbumId was set above, so a moved album is
                // checked against its new parent. A child may not allow more than a parent whose
                // limit is positive. Example: parent 100, requested 150, stored 0. A parent limit
                // of 0 or less causes no adjustment.
                global::ImageStoreNET.Classes.Data.Album parentAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(album.ParentAlbumId);
                //length restriction on parent? we do not allow a child a with larger allowed total size
                //than its parent. So in that case we set it to 0
                if (parentAlbum != null && parentAlbum.FileSizeRestriction > 0 && album.FileSizeRestriction > parentAlbum.FileSizeRestriction)
                    album.FileSizeRestriction = 0;
            }

            // -1 keeps the current value; any other number, including 0, is stored.
            if (notifyDaysBeforeArchive != -1)
            {
                album.NotifyDaysBeforeArchive = notifyDaysBeforeArchive;
            }

            // Same rule as for metadata: null keeps the conversion formats, and any collection
            // replaces them entirely.
            if (cfCollection != null)
            {
                global::ImageStoreNET.Classes.Data.ConversionFormatList data = new global::ImageStoreNET.Classes.Data.ConversionFormatList();
                foreach (IVConversionFormat md in cfCollection)
                {
                    data.Add(md.GetConversionFormat());
                }

                album.ConversionFormats = data;
            }

            // This is the only write to the store in this method; the metadata check above throws
            // before it is reached.
            DataFactory.Instance.UpdateAlbum(album);

            // For a new album the id is read only after the save.
            return album.Id;
        }

        /// <summary>
        /// Delete the album, and all its subalbums
        /// </summary>
        /// <param name="albumId">The id of the album that is to be deleted. Information
        /// about the deleted album get sent as event info</param>
        public static void DeleteAlbum(int albumId)
        {
            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            if (album == null)
                throw new IVAlbumNotFoundException(
                    string.Format("Album with id {0} was not found", albumId));

            // Only an album that IsAlbumEmpty reports as empty is deleted; otherwise the method
            // throws and nothing is removed.
            if (DataFactory.Instance.IsAlbumEmpty(albumId))
            {
                bool successful = DataFactory.Instance.DeleteAlbum(albumId);
                if (!successful)
                    throw new ApplicationException("The specified album could not be found");

                // The event is raised only after a successful delete, carrying the album id and
                // the folder event type.
                OnDeleteAlbumEvent(new IVDataEventArgs(albumId, IVDataEventArgs.IVEventTypes.IVEventFolder));
            }
            else
            {
                throw new ApplicationException("The album is not empty");
            }
        }

        /// <summary>
        /// Returns information about an album.
        /// </summary>
        /// <param name="albumId">The Id of the album to be returned</param>
        /// <returns>An IVAlbumData object.</returns>
        public static IVAlbumData GetAlbum(int albumId)
        {
            // Defaults to ReadAccess, so a caller without read access gets
            // IVAccessDeniedException.
            return GetAlbum(albumId, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Returns information about an album.
        /// </summary>
        /// <param name="albumId">The Id of the album to be returned</param>
        /// <param name="accessLevel">The required access level to this album</param>
        /// <returns>An IVAlbumData object.</returns>
        public static IVAlbumData GetAlbum(int albumId, IVAccessLevel accessLevel)
        {
            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            if (album == null)
                throw new IVAlbumNotFoundException(
                    string.Format("Album with id {0} was not found", albumId));

            IVAlbumData albumData = new IVAlbumData(album);

            // An album that exists but fails the requested access throws IVAccessDeniedException,
            // distinct from IVAlbumNotFoundException for an unknown id.
            if(! albumData.QueryDistinctAccess(accessLevel))
            {
                throw new IVAccessDeniedException(string.Format("Access was denied to album with id {0}", albumId));
            }

            return albumData;
        }

        /// <summary>
        /// Returns child albums of an album
        /// </summary>
        /// <param name="albumId">The Id of the album</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetChildAlbums(int albumId)
        {
            return GetChildAlbums(albumId, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Returns child albums of an album
        /// </summary>
        /// <param name="albumId">The Id of the album</param>
        /// <param name="accessLevel">The required access level of the child albums to be returned</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetChildAlbums(int albumId, IVAccessLevel accessLevel)
        {
            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            IVAlbumDataCollection albumDataCollection =
                new IVAlbumDataCollection(album.ChildAlbums);

            for (int i = 0; i < albumDataCollection.Count; i++)
            {
                // Unlike the tree methods, the requested access level is tested here as given.
                if (!albumDataCollection[i].QueryDistinctAccess(accessLevel))
                {
                    // Stepping i back after RemoveAt keeps the element that moved into slot i from
                    // being skipped.
                    albumDataCollection.RemoveAt(i);
                    i--;
                }
            }

            return albumDataCollection;
        }
        
        /// <summary>
        /// Returns a complete album tree. Having no depth limitations.
        /// </summary>
        /// <param name="albumId">The Id of the root album.</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId)
        {
            return GetCompleteAlbumTree(albumId, -1, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Returns a complete album tree.
        /// </summary>
        /// <param name="albumId">The Id of the root album.</param>
        /// <param name="nrOfLevels">The maximum depth of the album tree.</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels)
        {
            return GetCompleteAlbumTree(albumId, nrOfLevels, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Returns a complete album tree.
        /// </summary>
        /// <param name="albumId">The Id of the root album.</param>
        /// <param name="nrOfLevels">The maximum depth of the album tree.</param>
        /// <param name="accessLevel">The required access level of the child albums to be returned</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels, IVAccessLevel accessLevel)
        {
            IVAlbumDataCollection albumDataCollection = new IVAlbumDataCollection();

            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            int rootLevel = album.Level;

            //we DO have acces to root, right?
            IVAlbumData ad = new IVAlbumData(album, 0);
            // As with the children, any level other than IgnoreAccess is tested as ReadAccess.
            // Without read access to the root the result is an empty collection rather than an
            // exception. The root is added with level 0.
            if(accessLevel != IVAccessLevel.IgnoreAccess && 
                ad.QueryDistinctAccess(IVAccessLevel.ReadAccess) == false)
            {
                return albumDataCollection; //no access, return empty collection
            }
            albumDataCollection.Add(ad);

            // An empty path with ignorePath set to true expands every branch. An nrOfLevels of -1
            // or 0 imposes no depth limit here, unlike GetAlbumTree, where 0 returns the root
            // alone.
            PopulateAlbumList(album, albumDataCollection, new IntList(), true, rootLevel, nrOfLevels, accessLevel);

            return albumDataCollection;
        }
        
        /// <summary>
        /// Returns a tree of child albums of an album
        /// </summary>
        /// <param name="albumId">The Id of the album at the root of the tree</param>
        /// <param name="openAlbum">Id of the album that is to be expanded</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum)
        {
            return GetAlbumTree(albumId, openAlbum, -1);
        }

        /// <summary>
        /// Returns a tree of child albums of an album
        /// </summary>
        /// <param name="albumId">The Id of the album at the root of the tree</param>
        /// <param name="openAlbum">Id of the album that is to be expanded</param>
        /// <param name="nrOfLevels">The maximum depth of the tree</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels)
        {
            return GetAlbumTree(albumId, openAlbum, nrOfLevels, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Returns a tree of child albums of an album
        /// </summary>
        /// <param name="albumId">The Id of the album at the root of the tree</param>
        /// <param name="openAlbum">Id of the album that is to be expanded</param>
        /// <param name="nrOfLevels">The maximum depth of the tree</param>
        /// <param name="accessLevel">The required access level of the child albums to be returned</param>
        /// <returns>An IVAlbumDataCollection object containing information
        /// about the child albums of an album.</returns>
        public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels, IVAccessLevel accessLevel)
        {
            IVAlbumDataCollection albumDataCollection =
                new IVAlbumDataCollection();

            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);

            int rootLevel = album.Level;

            //we DO have acces to root, right?
            IVAlbumData ad = new IVAlbumData(album, 0);
            if(accessLevel != IVAccessLevel.IgnoreAccess &&
                !ad.QueryDistinctAccess(IVAccessLevel.ReadAccess))
            {
                return albumDataCollection; //no access, return empty collection
            }

            // The path is collected from openAlbum upward and stops before albumId, so index 0 is
            // openAlbum and the last entry is the child of albumId on the way down.
            // PopulateAlbumList consumes it from the end. If albumId is never met, the walk goes
            // on until a parent lookup returns null. An openAlbum of zero or below leaves the path
            // empty, so only the first level below albumId is listed.
            IntList selectedPath = new IntList();
            //bulid the list of albums to open...
            if (openAlbum > 0)
            {
                global::ImageStoreNET.Classes.Data.Album currentAlbum =
                    DataFactory.Instance.RootAlbum.GetIndexedAlbum(openAlbum);

                while (currentAlbum != null)
                {
                    if (currentAlbum.Id == albumId)
                        break;

                    selectedPath.Add(currentAlbum.Id);

                    currentAlbum =
                        DataFactory.Instance.RootAlbum.GetIndexedAlbum(currentAlbum.ParentAlbumId);
                }
            }

            albumDataCollection.Add(ad);

            // Zero levels means the root alone. PopulateAlbumList would treat zero as unlimited,
            // so this return must stay before the call.
            if (nrOfLevels == 0)
                return albumDataCollection;

            PopulateAlbumList(album, albumDataCollection, selectedPath, false, rootLevel, nrOfLevels, accessLevel);

            return albumDataCollection;
        }

        private static void PopulateAlbumList(global::ImageStoreNET.Classes.Data.Album parent, IVAlbumDataCollection albumDataCollection, IntList selectedPath, bool ignorePath, int rootLevel, int nrOfLevels, IVAccessLevel accessLevel)
        {
            int level = 0;
            IVAlbumData ivAlbumData;

            // Depth first: each album is followed directly by its descendants in the flat
            // collection, and the level stored in IVAlbumData carries the depth.
            foreach (global::ImageStoreNET.Classes.Data.Album album in parent.ChildAlbums)
            {
                level = album.Level - rootLevel;
                // Level is counted from the tree's root, so direct children are level 1. Any
                // nrOfLevels of zero or below means no limit here; GetAlbumTree handles zero
                // itself before calling. Returning, rather than skipping, also stops the remaining
                // siblings of this parent.
                if (nrOfLevels > 0 && level > nrOfLevels)
                    return;

                ivAlbumData = new IVAlbumData(album, level);

                // Children are tested for ReadAccess whatever level was asked for; only
                // IgnoreAccess turns the test off. A child that fails is left out together with
                // its whole subtree, because recursion only happens for albums that were added.
                if (accessLevel == IVAccessLevel.IgnoreAccess ||
                    ivAlbumData.QueryDistinctAccess(IVAccessLevel.ReadAccess))
                {
                    albumDataCollection.Add(ivAlbumData);

                    if (ignorePath ||
                        (selectedPath.Count > 0 && ivAlbumData.Id == selectedPath[selectedPath.Count - 1]))
                    {
                        // Only the id just matched is dropped from the path, so the next level
                        // looks for the following id toward openAlbum. Example: with root R and
                        // openAlbum B under A under R, the path is [B, A]. A is expanded with [B],
                        // and B is expanded with an empty path, so B's children are listed but
                        // none of them is expanded. With ignorePath every accessible child is
                        // expanded and the path is never consulted.
                        PopulateAlbumList(album, albumDataCollection, new IntList(selectedPath, 0, selectedPath.Count - 1),
                            ignorePath, rootLevel, nrOfLevels, accessLevel);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the specified file from the database. The file must reside
        /// in a directory where the user has the right to delete images and the file must
        /// not be in archive, preview, or in use.
        /// </summary>
        /// <param name="fileId">The Id of the file to be deleted.</param>
        public static void DeleteFile(int fileId)
        {
            // Call the more fitting method of this function
            DeleteFile (fileId, false);
        }

        /// <summary>
        /// Deletes the specified file from the database. The file must reside
        /// in a directory where the user has the right to delete images and the file must
        /// not be in  archive, preview or in use. This method exists so that you can force the
        /// deletion of files even if it's in use somewhere.
        /// </summary>
        /// <param name="fileId">The Id of the file to be deleted.</param>
        /// <param name="forceDelete">Set to true in order to force deletion, even for images that's in use</param>
        public static void DeleteFile(int fileId, bool forceDelete)
        {
            // Without forceDelete, a file reported as in use by UsedImagesProvider is refused.
            // With forceDelete the in-use check is skipped entirely.
            if (!forceDelete && DataFactory.Instance.UsedImagesProvider.IsImageInUse(fileId))
            {
                throw new ApplicationException("The specified file is in use");
            }

            bool result = DataFactory.Instance.DeleteDataObject(fileId);
            // A false result covers both an unknown id and an aborted delete, so callers cannot
            // tell the two apart from the exception.
            if (!result)
            {
                throw new ApplicationException("The specified file could not be found in the database, or the operation was aborted");
            }
        }

        /// <summary>
        /// Uploads the specified file to ImageVault.
        /// </summary>
        /// <param name="addUser">A User object that defines the ownership of the uploaded file.</param>
        /// <param name="file">The file that is to be added</param>
        /// <returns>The Id of the newly created IVFileData-object.</returns>
        public static int UploadFile(User addUser, System.Web.HttpPostedFile file)
        {
            // Any non-zero effective upload right is enough. The check concerns addUser, not the
            // current user.
            Rights rights = DataFactory.Instance.GetEffectiveRights(RightsType.UploadFilesToAlbum, addUser);
            if (rights.Value == 0)
            {
                throw new IVAccessDeniedException("User does not have upload rights");
            }

            // Only the last path segment is kept as the original name, because a posted FileName
            // can carry the client's path.
            System.IO.FileInfo fInfo = new System.IO.FileInfo(file.FileName);
            string origFileName = fInfo.Name;
            

            // The posted file is saved into the upload location for addUser before FinalizeUpload
            // reads it from there.
            System.IO.FileInfo destination = DataFactory.Instance.GetUploadFile(addUser.Name, null, file.FileName);
            file.SaveAs(destination.FullName);
            int newFileId = DataFactory.Instance.FinalizeUpload(destination, addUser.Name, origFileName);
            
            return newFileId;
        }

        /// <summary>
        /// Uploads the specified file to ImageVault.
        /// </summary>
        /// <param name="addUser">A User object that defines the ownership of the uploaded file.</param>
        /// <param name="file">The file that is to be added</param>
        /// <returns>The Id of the newly created IVFileData-object.</returns>
        public static int UploadFile(User addUser, System.IO.FileInfo file)
        {
            Rights rights = DataFactory.Instance.GetEffectiveRights(RightsType.UploadFilesToAlbum, addUser);
            if (rights.Value == 0)
            {
                throw new IVAccessDeniedException("User does not have upload rights");
            }

            // No copy is made in this method; FinalizeUpload receives the file as given, with its
            // own name as the original name.
            int newFileId = DataFactory.Instance.FinalizeUpload(file, addUser.Name, file.Name);

            return newFileId;
        }
        
        /// <summary>
        /// Updates the indicated fileData.
        /// They should be validated before calling this method.
        /// </summary>
        public static void UpdateFile(int fileID, int targetAlbumID, IVMetaDataCollection metaData, IVCategoryCollection categories, User user)
        {
            //make sure the file exists
            IVFileData fileData = GetFile(fileID, IVAccessLevel.IgnoreAccess);
            if(fileData == null) 
                throw new IVFileNotFoundException("A file with the supplied ID could not be found");

            //check if the file is moved from one album to another
            if(fileData.AlbumId != targetAlbumID)
            {
                //check if the user has access to move images from the current album
                //The user also must have move rights to the target folder, this is inherited from the 
                // group via the getEffectiveRights defined below
                if (fileData.AlbumId == UploadAlbumID)
                {
                    // A file still in the upload album needs only upload rights to leave it. From
                    // any other album, the user's direct MoveOrRenameAlbum flag on the source
                    // album is required.
                    Rights effective = DataFactory.Instance.GetEffectiveRights(RightsType.UploadFilesToAlbum, user);
                    if (effective.Value == 0)
                    {
                        throw new IVAccessDeniedException("User does not have rights to move from the current album");
                    }
                }
                else
                {
                    int directRights = DataFactory.Instance.GetDirectUserRights(fileData.AlbumId, user);
                    if ((directRights & (int)RightsType.MoveOrRenameAlbum) == 0)
                    {
                        throw new IVAccessDeniedException("User does not have rights to move from the current album");
                    }
                }

                // Check if the new album is ok
                int directDestinationRights = DataFactory.Instance.GetDirectUserRights(targetAlbumID, user);
                // The target needs the MoveOrRenameAlbum flag too. These move checks run only when
                // the album actually changes.
                if ((directDestinationRights & (int)RightsType.MoveOrRenameAlbum) == 0)
                {
                    throw new IVAccessDeniedException("User does not have rights to move to the requested album");
                }
            }

            //check if user have the needed access rights
            int directRight = DataFactory.Instance.GetDirectUserRights(targetAlbumID, user);
            //make sure the user has the rights
            if ((directRight & (int)RightsType.EditImage) == 0)
            {
                // EditImage on the target is required for every update, whether or not the file is
                // moved.
                throw new IVAccessDeniedException("User does not have rights to change data in this album");
            }

            //make sure that all mandatory metadata of the target album is set
            IVAlbumData albData = GetAlbum(targetAlbumID, IVAccessLevel.IgnoreAccess);
            // The target is read with IgnoreAccess because rights were already settled through the
            // flags above. An unknown target still throws IVAlbumNotFoundException.
            IVMetaDataCollection mdCol = albData.MetaData;

            foreach (IVMetaData md in mdCol)
            {
                if (md.IsMandatory)
                {
                    // A null metaData is accepted only when the target album has no mandatory
                    // metadata.
                    IVMetaData should_be_found = metaData == null ? null : metaData.GetByID(md.Id);

                    if (should_be_found == null)
                    {
                        throw (new System.ArgumentException("Mandatory metadata was not supplied", "metaData"));
                    } else {
                        // A value made only of whitespace counts as missing.
                        if(should_be_found.Value == null || should_be_found.Value.Trim().Length == 0) {
                           throw(new System.ArgumentException("Mandatory metadata must have a value", "metaData"));
                        } //if should_be_found.value is empty
                    } //else should_be_found == null
                } //if isMandatory
            } //foreach

            //now check if mandatory categories
            if (categories == null || categories.Count < 1)
            {
                // Missing categories fail only while mandatory categories are enabled. All checks
                // finish before UpdateImage, so a rejected call writes nothing.
                if (!DataFactory.MandatoryCategoriesDisabled) // Skip this test if the mandatory categories options is disabled
                {
                    throw new ArgumentException("No categories was supplied", "categories");
                }
            }

            DataFactory.Instance.UpdateImage(fileID, targetAlbumID, metaData, categories);
        }

        /// <summary>
        /// Retrieve information about a file
        /// </summary>
        /// <param name="fileId">The IVFileData object Id.</param>
        /// <returns>An IVFileData object containing information
        /// about the requested file.</returns>
        public static IVFileData GetFile(int fileId)
        {
            return GetFile(fileId, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Retrieve information about a file
        /// </summary>
        /// <param name="fileId">The IVFileData object Id.</param>
        /// <param name="accessLevel">The user info will be grabbed with accesslevel read or higher</param>
        /// <returns>An IVFileData object containing information
        /// about the requested file.</returns>
        public static IVFileData GetFile(int fileId, IVAccessLevel accessLevel)
        {
            User grabUser;
            // IgnoreAccess reads as SystemUser and skips the access test below; any other level
            // reads as the current user.
            if (accessLevel == IVAccessLevel.IgnoreAccess)
            {
                grabUser = SystemUser;
            }
            else
            {
                grabUser = CurrentUser;
            }

            DataObject dObj;
            DataFactory.Instance.GetDataObject(fileId, out dObj);

            if (dObj == null)
                throw new IVFileNotFoundException(
                    string.Format("File with id {0} was not found", fileId));

            IVFileData fileData = new IVFileData(dObj);
            // The test compares user names and always asks for ReadAccess, whatever higher level
            // was requested.
            if(grabUser.Name != SystemUser.Name) {
            	if(! fileData.QueryDistinctAccess(IVAccessLevel.ReadAccess)) {
	                throw new IVAccessDeniedException(string.Format("Access was denied to file with id {0}", fileId));
	            }
            }

            return fileData;
        }

        /// <summary>
        /// Retrieve distict access information about al files in a album.
        /// </summary>
        /// <param name="albumId">The IVAlbumData object Id.</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <returns>An IVFileDataCollection containing information about the requested files.</returns>
        public static IVFileDataCollection GetFiles(int albumId, bool recursive)
        {
            return FindFilesWithCriteria(albumId, null, null, IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Retrieve distict access information about al files in a album.
        /// </summary>
        /// <param name="albumId">The IVAlbumData object Id.</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <param name="accessLevel">The user info will be grabbed with accesslevel read or higher</param>
        /// <returns>An IVFileDataCollection containing information about the requested files.</returns>
        public static IVFileDataCollection GetFiles(int albumId, bool recursive, IVAccessLevel accessLevel)
        {
            return FindFilesWithCriteria(albumId, null, null, IVSearchConditions.Or, null, recursive, accessLevel);
        }

        /// <summary>
        /// Performs a search in children of the specified album for files matching
        /// the supplied search query.
        /// </summary>
        /// <param name="albumId">The Id of the album where the search is to be performend.</param>
        /// <param name="searchQuery">The string that defines the filename</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <returns>An IVFileDataCollection containing information about the matching files.</returns>
        public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive)
        {
            return FindFilesWithCriteria(albumId, searchQuery, null,
                IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
        }

        /// <summary>
        /// Performs a search in children of the specified album for files matching
        /// the supplied search query.
        /// </summary>
        /// <param name="albumId">The Id of the album where the search is to be performend.</param>
        /// <param name="searchQuery">The string that defines the filename</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <param name="accessLevel">The user info will be grabbed with accesslevel read or higher</param>
        /// <returns>An IVFileDataCollection containing information about the matching files.</returns>
        public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive, IVAccessLevel accessLevel)
        {
            return FindFilesWithCriteria(albumId, searchQuery, null,
                IVSearchConditions.Or, null, recursive, accessLevel);
        }

        /// <summary>
        /// Performs a search in children of the specified album for files matching
        /// the supplied search query.
        /// </summary>
        /// <param name="albumId">The Id of the album where the search is to be performend. 
        /// This value can also be represented by one of the IvPredefinedAlbumId's</param>
        /// <param name="searchQuery">The string that defines the filename</param>
        /// <param name="categories">An IVCategoryCollector holding the categories to search 
        /// for</param>
        /// <param name="categorySearchCondition">Defines how the categories is to be 
        /// interpreted</param>
        /// <param name="metaData">An IVMetaDataCollection holding the metadata to search 
        /// for</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <returns>An IVFileDataCollection containing information about the matching files.</returns>
        public static IVFileDataCollection FindFilesWithCriteria(
            int albumId, string searchQuery, IVCategoryCollection categories,
            IVSearchConditions categorySearchCondition, IVMetaDataCollection metaData, bool recursive)
        {
            return FindFilesWithCriteria(albumId, searchQuery, categories,
            categorySearchCondition, metaData, recursive, IVAccessLevel.ReadAccess);
        }
        
        /// <summary>
        /// Performs a search in children of the specified album for files matching
        /// the supplied search query.
        /// </summary>
        /// <param name="albumId">The Id of the album where the search is to be performend. 
        /// This value can also be represented by one of the IvPredefinedAlbumId's</param>
        /// <param name="searchQuery">The string that defines the filename</param>
        /// <param name="categories">An IVCategoryCollector holding the categories to search 
        /// for</param>
        /// <param name="categorySearchCondition">Defines how the categories is to be 
        /// interpreted</param>
        /// <param name="metaData">An IVMetaDataCollection holding the metadata to search 
        /// for</param>
        /// <param name="recursive">Flag to indicate subfolders should be included</param>
        /// <param name="accessLevel">The user info beeing retreived will have access of accesslevel 'accessLevel' or higher</param>
        /// <returns>An IVFileDataCollection containing information about the matching files.</returns>
        public static IVFileDataCollection FindFilesWithCriteria(
            int albumId, string searchQuery, IVCategoryCollection categories,
            IVSearchConditions categorySearchCondition, IVMetaDataCollection metaData, bool recursive, IVAccessLevel accessLevel)
        {
            User grabUser;
            if (accessLevel == IVAccessLevel.IgnoreAccess)
            {
                grabUser = SystemUser;
            }
            else
            {
                grabUser = CurrentUser;
            }

            // The condition is cast to SearchConditions by number, so these values must stay in
            // step with that enum. Or, and every condition not listed here, map to 1.
            int categoryParameter = 1;

            if (categorySearchCondition == IVSearchConditions.NotSet)
                categoryParameter = 0;
            else if (categorySearchCondition == IVSearchConditions.StartsWith)
                categoryParameter = 10;
            else if (categorySearchCondition == IVSearchConditions.EndsWith)
                categoryParameter = 11;
            else if (categorySearchCondition == IVSearchConditions.Like)
                categoryParameter = 8;
            
            DataObjectList fileList = null;
            // Only positive ids, the upload album and the personal album are searched. The archive
            // and shopping albums, and any other id of zero or below, give an empty collection.
            // Archived files are always excluded.
            if (albumId > 0 || albumId == UploadAlbumID ||
                albumId == PersonalAlbumID)
            {
                fileList =
                DataFactory.Instance.GetImages(
                        albumId, global::ImageStoreNET.Classes.Data.ArchiveSearchOptions.IVASNoArchived, searchQuery, categories,
                        (global::ImageStoreNET.Classes.Data.SearchConditions)categoryParameter, metaData, (global::ImageStoreNET.Classes.Data.IptcKeyList)null,
                        (string)null, global::ImageStoreNET.Classes.Data.AddedBySearchOptions.Any, false, false, string.Empty, grabUser, recursive
                );
            }


            // Callers always get a collection, never null.
            if (fileList == null)
                fileList = new DataObjectList();

            return new IVFileDataCollection(fileList);
        }

        /// <summary>
        /// Retreives all MetaData for the specified album containing the specified value
        /// </summary>
        /// <param name="albumData">The album to search</param>
        /// <param name="metaData">The MetaData object holding MetaDataType and value to search for</param>
        /// <returns>An object of type IVFileDataCollection</returns>
        public static IVFileDataCollection GetFilesByMetadata(IVAlbumData albumData, IVMetaData metaData)
        {
            if (albumData == null || metaData == null)
                throw new ArgumentException("Input parameters can not be null");

            //get the apropriate album:
            global::ImageStoreNET.Classes.Data.Album album =
                DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumData.Id);

            if (album == null)
                throw new IVAlbumNotFoundException(
                    string.Format("Album with id {0} was not found", albumData.Id));

            global::ImageStoreNET.Classes.Data.MetaData md =
                DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metaData.Id);

            // An id unknown to DataFactory.Instance.MetaData throws ArgumentException rather than
            // a not-found exception.
            if (md == null)
                throw new ArgumentException(
                    string.Format("No IVMetaData with id {0} was not found", metaData.Id));

            //change the attached value
            md[(string)null] = metaData.Value;

            DataObjectList fileList = null;
            fileList =
                DataFactory.Instance.GetFilesByMetadata(
                album,
                md
                );

            return new IVFileDataCollection(fileList);
        }

        /// <summary>
        /// Retreive information about a specific user
        /// </summary>
        /// <param name="username">The username of the user to be returned.</param>
        /// <returns>A User-object containing information about the specified user.</returns>
        public static User GetUser(string username)
        {
            return DataFactory.Instance.ISecurity.GetUser(username);
        }

        /// <summary>
        /// Retreive information about a specific user
        /// </summary>
        /// <param name="principal">Require principal to be of type WindowsPrincipal or contain a type of type WindowsIdentity</param>
        /// <returns>A User-object containing information about the specified user.</returns>
        public static User GetUser(System.Security.Principal.IPrincipal principal)
        {
            return DataFactory.Instance.ISecurity.GetUser(principal);
        }
    }
}
