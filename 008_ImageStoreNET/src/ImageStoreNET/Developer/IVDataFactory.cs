using System;
using System.Drawing;
using System.IO;
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using ImageStoreNET.Developer.Filters;
using ImageStoreNET.Classes.Web;
using EPiServer.DataAbstraction;
using EPiServer.Security;
using Se.AlteTec;

namespace ImageStoreNET.Developer
{
	/// <summary>
	/// Summary description for IVDataFactory.
	/// </summary>
	public sealed class IVDataFactory
	{
		#region SystemUser
		private static UserSid SystemUser
		{
			get { return ImageStoreNET.Classes.Data.DataFactory.SystemUser; }
		}
		#endregion
		#region CurrentUser
		internal static UserSid CurrentUser
		{
			get
			{
				// Requires an HTTP request context. Any principal that is not a UnifiedPrincipal,
				// including an unauthenticated one, is treated as Anonymous.
				UnifiedPrincipal principal = HttpContext.Current.User as UnifiedPrincipal;
				if (principal != null)
				{
					return UserSid.Load(principal.Sid);
				}
				else
				{
					return ImageStoreNET.Classes.Data.DataFactory.Anonymous;
				}
			}
		}
		#endregion
		#region Constructor
		// We don't need instances of this class
		private IVDataFactory()
		{
		}
		#endregion
		#region MetaDatas
		/// <summary>
		/// Retrieves all metadata
		/// </summary>
		/// <returns>A collection with fetched metadata</returns>
		public static IVMetaDataCollection GetAllMetaData()
		{
			return new IVMetaDataCollection(ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData);
		}

		#endregion
		#region Categories
		/// <summary>
		/// Retrieves all categories
		/// </summary>
		/// <returns></returns>
		public static IVCategoryCollection GetAllCategories()
		{
			return new IVCategoryCollection(ImageStoreNET.Classes.Data.DataFactory.Instance.Categories);
		}
		#endregion
		#region Albums

		/// <summary>
		/// Retrieves an album by its ID
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve</param>
		/// <returns>The album corresponding to the Id</returns>
		public static IVAlbumData GetAlbum(int albumId)
		{
			return GetAlbum(albumId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves an album by its ID enforcing the given access level
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve</param>
		/// <returns>The album corresponding to the Id</returns>
		public static IVAlbumData GetAlbum(int albumId, IVAccessLevel accessLevel)
		{
			ImageStoreNET.Classes.Data.Album album = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (album == null)
			{
				throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
			}
			IVAlbumData result = new IVAlbumData(album);
			// A missing album throws IVAlbumNotFoundException, while an unreadable one throws
			// IVAccessDeniedException, so callers can tell the two apart.
			if (!result.QueryDistinctAccess(accessLevel))
			{
				throw new IVAccessDeniedException(String.Format("Access was denied to album with id {0}", albumId));
			}
			return result;
		}

		/// <summary>
		/// Retrieves the subalbums from the specified album
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve subalbums from</param>
		/// <returns>The subalbums to the album specified in the id parameter</returns>
		public static IVAlbumDataCollection GetChildAlbums(int albumId)
		{
			return GetChildAlbums(albumId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves the subalbums from the specified album enforcing the given access level
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve subalbums from</param>
		/// <returns>The subalbums to the album specified in the id parameter</returns>
		public static IVAlbumDataCollection GetChildAlbums(int albumId, IVAccessLevel accessLevel)
		{
			ImageStoreNET.Classes.Data.Album album = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (album == null)
			{
				throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
			}
			IVAlbumDataCollection result = new IVAlbumDataCollection(album.ChildAlbums);
			for (int i = 0; i < result.Count; i++)
			{
				if (!result[i].QueryDistinctAccess(accessLevel))
				{
					// After RemoveAt the next album moves into slot i. Stepping i back makes sure
					// it is tested too instead of being skipped.
					result.RemoveAt(i);
					i--;
				}
			}
			return result;
		}

		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve subalbums from</param>
		/// <returns>An IVAlbumCollection with IVAlbumData objects</returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId)
		{
			return GetCompleteAlbumTree(albumId, -1, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve subalbums from</param>
		/// <param name="nrOfLevels">Number of levels to retrieve. To retrieve just 
		/// the first band of childalbums, choose one.</param>
		/// <returns></returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels)
		{
			return GetCompleteAlbumTree(albumId, nrOfLevels, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// Albums with insufficient access will be skipped including all its sub albums.
		/// </summary>
		/// <param name="albumId">Id of the album to retrieve subalbums from</param>
		/// <param name="nrOfLevels">Number of levels to retrieve. To retrieve just 
		/// the first band of childalbums, choose one.</param>
		/// <param name="accessLevel">The access level to enforce</param>
		/// <returns>An IVAlbumDataCollection with IVAlbumData objects</returns>
		public static IVAlbumDataCollection GetCompleteAlbumTree(int albumId, int nrOfLevels, IVAccessLevel accessLevel)
		{
			IVAlbumDataCollection result = new IVAlbumDataCollection();
			ImageStoreNET.Classes.Data.Album rootAlbum = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (rootAlbum == null)
			{
				throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
			}
			// The root is stored at level 0, and descendants get their depth relative to it.
			IVAlbumData rootData = new IVAlbumData(rootAlbum, 0);
			int rootLevel = rootAlbum.Level;
			// With IgnoreAccess the root is returned even without rights. Otherwise a denied root
			// yields an empty collection rather than an exception, and none of its subalbums are
			// listed.
			if (accessLevel != IVAccessLevel.IgnoreAccess && !rootData.QueryDistinctAccess(accessLevel))
			{
				return result;
			}

			result.Add(rootData);
			// With ignorePath set, every accessible album is expanded, so the path list is never
			// matched.
			IntList selectedPath = new IntList(); // Dummy to trick the populateAlbumList method
			// nrOfLevels of zero or less reaches PopulateAlbumList unchanged, so it means no depth
			// limit here.
			PopulateAlbumList(rootAlbum, result, selectedPath, true, rootLevel, nrOfLevels, accessLevel);
			return result;
		}


		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// </summary>
		/// <param name="albumId">The id of the top level album to retrieve</param>
		/// <param name="openAlbum">Id of an album under the top level album. Albums on this path will
		/// be opened </param>
		/// <returns>An IVAlbumDataCollection with IVAlbumData objects</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum)
		{
			return GetAlbumTree(albumId, openAlbum, -1);
		}

		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// </summary>
		/// <param name="albumId">The id of the top level album to retrieve</param>
		/// <param name="openAlbum">Id of an album under the top level album. Albums on this path will
		/// be opened </param>
		/// <param name="nrOfLevels">Number of levels to retrieve. To retrieve just 
		/// the first band of childalbums, choose one.</param>
		/// <returns>An IVAlbumDataCollection with IVAlbumData objects</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels)
		{
			return GetAlbumTree(albumId, openAlbum, nrOfLevels, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves the subalbums recursively from the specified album.
		/// Albums with insufficient access will be skipped including all its sub albums.
		/// </summary>
		/// <param name="albumId">The id of the top level album to retrieve</param>
		/// <param name="openAlbum">Id of an album under the top level album. Albums on this path will
		/// be opened </param>
		/// <param name="nrOfLevels">Number of levels to retrieve. To retrieve just 
		/// the first band of childalbums, choose one.</param>
		/// <param name="accessLevel">The access level to enforce</param>
		/// <returns>An IVAlbumDataCollection with IVAlbumData objects</returns>
		public static IVAlbumDataCollection GetAlbumTree(int albumId, int openAlbum, int nrOfLevels, IVAccessLevel accessLevel)
		{
			IVAlbumDataCollection result = new IVAlbumDataCollection();
			ImageStoreNET.Classes.Data.Album rootAlbum = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(albumId);
			if (rootAlbum == null)
			{
				throw new IVAlbumNotFoundException(String.Format("Album with id {0} was not found", albumId));
			}
			IVAlbumData rootData = new IVAlbumData(rootAlbum, 0);
			int rootLevel = rootAlbum.Level;
			if (accessLevel != IVAccessLevel.IgnoreAccess && !rootData.QueryDistinctAccess(accessLevel))
			{
				return result;
			}

			IntList selectedPath = new IntList();
			if (openAlbum > 0)
			{
				// Walks from openAlbum up through its parents until albumId is reached, collecting
				// ids child-first. Example: albumId 1 and openAlbum 7, where 7's parent is 5 and
				// 5's parent is 1, gives [7, 5]. If openAlbum is not below albumId, the walk runs
				// until GetIndexedAlbum returns null.
				for (ImageStoreNET.Classes.Data.Album selAlb = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(openAlbum); selAlb != null && selAlb.Id != albumId; selAlb = ImageStoreNET.Classes.Data.DataFactory.Instance.RootAlbum.GetIndexedAlbum(selAlb.ParentAlbumId))
				{
					selectedPath.Add(selAlb.Id);
				}
			}
			result.Add(rootData);
			// Zero returns only the root here. PopulateAlbumList would otherwise treat zero as no
			// depth limit.
			if (nrOfLevels == 0)
			{
				return result;
			}
			else
			{
				PopulateAlbumList(rootAlbum, result, selectedPath, false, rootLevel, nrOfLevels, accessLevel);
				return result;
			}
		}

		#region PopulateAlbumList
		private static void PopulateAlbumList(ImageStoreNET.Classes.Data.Album parent, IVAlbumDataCollection albumDataCollection, IntList selectedPath, bool ignorePath, int rootLevel, int nrOfLevels, IVAccessLevel accessLevel)
		{
			foreach (ImageStoreNET.Classes.Data.Album album in parent.ChildAlbums)
			{
				int level = album.Level - rootLevel;
				// Level is relative to the tree root. Example: root at Level 2 and a child at
				// Level 4 gives level 2, so with nrOfLevels 1 it stops. This returns rather than
				// continues, so the first child past the limit ends the whole call. nrOfLevels of
				// zero or less sets no limit.
				if (nrOfLevels > 0 && level > nrOfLevels)
				{
					return;
				}
				IVAlbumData albumData = new IVAlbumData(album, level);
				if (accessLevel == IVAccessLevel.IgnoreAccess || albumData.QueryDistinctAccess(accessLevel))
				{
					albumDataCollection.Add(albumData);
					// Recursion follows the path from its last entry backwards. That entry is the
					// child of the current album on the way to openAlbum. With [7, 5], album 5 is
					// expanded first and then 7; their siblings are listed but not expanded. The
					// recursive call gets the path minus the entry just matched.
					if (ignorePath || (selectedPath.Count > 0 && albumData.Id == selectedPath[selectedPath.Count - 1]))
					{
						// Only do recursion on selected path
						PopulateAlbumList(album, albumDataCollection, new IntList(selectedPath, 0, selectedPath.Count - 1), ignorePath, rootLevel, nrOfLevels, accessLevel);
					}
				}
			}
		}
		#endregion
		#endregion

		#region Upload

		#region UploadFile

		/// <summary>
		/// Uploads a file from a HttpPostedFile usually retrieved from a File upload control
		/// The file is placed inside the root "Upload" album and has no metadata or categories
		/// set to it.
		/// </summary>
		/// <param name="addUser">The user to use as the AddUser for the file</param>
		/// <param name="file">The file to upload</param>
		/// <returns>The value of the uploaded file</returns>
		public static int UploadFile(UserSid addUser, HttpPostedFile file)
		{
			Rights rights = ImageStoreNET.Classes.Data.DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, addUser);
			// A zero rights value means no upload right at all; any non-zero value allows the
			// upload.
			if (rights.Value == 0)
			{
				throw new IVAccessDeniedException("User does not have upload rights");
			}
			// Only the name part of the posted file name is stored. Some browsers send the full
			// client path in HttpPostedFile.FileName.
			FileInfo fi = new FileInfo(file.FileName); 
			string fileName = fi.Name;
			FileInfo tempFile = ImageStoreNET.Classes.Data.DataFactory.Instance.GetUploadFile(addUser, null, file.FileName);
			// The posted content must be written to the upload location before FinalizeUpload
			// reads it from there.
			file.SaveAs(tempFile.FullName);
			int result = ImageStoreNET.Classes.Data.DataFactory.Instance.FinalizeUpload(tempFile, addUser.ID, fileName);
			return result;
		}

		/// <summary>
		/// Uploads a file from a FileInfo object
		/// The file is placed inside the root "Upload" album and has no metadata or categories
		/// set to it.
		/// </summary>
		/// <param name="addUser">The user to use as the AddUser for the file</param>
		/// <param name="file">The file to upload</param>
		/// <returns>The value of the uploaded file</returns>
		public static int UploadFile(UserSid addUser, FileInfo file)
		{
			Rights rights = ImageStoreNET.Classes.Data.DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, addUser);
			if (rights.Value == 0)
			{
				throw new IVAccessDeniedException("User does not have upload rights");
			}
			// The FileInfo is passed straight to FinalizeUpload; no copy is made here first.
			int result = ImageStoreNET.Classes.Data.DataFactory.Instance.FinalizeUpload(file, addUser.ID, file.Name);
			return result;
		}
		#endregion

		#region UpdateFile
		/// <summary>
		/// Updates a files album placement and metadata
		/// </summary>
		/// <param name="fileId">Id of the file to update</param>
		/// <param name="targetAlbumID">Id of the album to move to</param>
		/// <param name="metaData">Metadata object to supply the file</param>
		/// <param name="categories">Categories to set to the file</param>
		/// <param name="user">User performing the move, used to verify rights</param>
		/// <exception cref="IVFileNotFoundException">When a file was not found.</exception>
		/// <exception cref="IVAccessDeniedException">When the user doesn't have enough rights.</exception>
		public static void UpdateFile(int fileID, int targetAlbumID, IVMetaDataCollection metaData, IVCategoryCollection categories, UserSid user)
		{
			// The file is looked up as the system user, so the lookup itself never fails on
			// access. Rights are checked below against the supplied user instead.
			IVFileData fileObject = GetFile(fileID, IVAccessLevel.IgnoreAccess);

			if (fileObject == null)
				throw new IVFileNotFoundException("A file with the supplied ID could not be found");

			// if the album we are coming from is not the same as we are moving to, do extra right checking...
			if (fileObject.AlbumId != targetAlbumID)
			{
				// check from album rights...
				if (fileObject.AlbumId == -1)
				{
					Rights rights = ImageStoreNET.Classes.Data.DataFactory.Instance.GetEffectiveRights(ImageStoreNET.Classes.Data.RightsType.UploadAlbumRight, user);
					if (rights.Value == 0)
						throw new IVAccessDeniedException("User does not have rights to move from the current album");
				}
				else
				{
					int rightsValue = ImageStoreNET.Classes.Data.DataFactory.Instance.GetDirectUserRights(fileObject.AlbumId, user);
					// A move needs bit value 2 in the user's direct rights on both the source and
					// the target album.
					if ((rightsValue & 2) == 0)
						throw new IVAccessDeniedException("User does not have rights to move from the current album");
				}
				// check to album rights
				int rightsValueMoveTo = ImageStoreNET.Classes.Data.DataFactory.Instance.GetDirectUserRights(targetAlbumID, user);
				if ((rightsValueMoveTo & 2) == 0)
					throw new IVAccessDeniedException("User does not have rights to move to the requested album");

			}

			int targetAlbumRights = ImageStoreNET.Classes.Data.DataFactory.Instance.GetDirectUserRights(targetAlbumID, user);
			// Bit value 4 on the target album is required for every update, whether or not the
			// file moves.
			if ((targetAlbumRights & 4) == 0)
				throw new IVAccessDeniedException("User does not have rights to change data in this album");

			IVAlbumData targetAlbum = GetAlbum(targetAlbumID);
			
			// get the metadata for the target album
			IVMetaDataCollection albumMetaData = targetAlbum.MetaData;
			
			// check if user has supplied required metadata
			foreach (ImageStoreNET.Developer.Core.IVMetaData metaDataDef in albumMetaData)
			{
				// if the metadata is mandatory...
				if (metaDataDef.IsMandatory)
				{
					// ...but it wasn't supplied...
					ImageStoreNET.Developer.Core.IVMetaData metaDataObj = metaData.GetByID(metaDataDef.Id);
					if (metaDataObj == null)
						throw new ArgumentException("Mandatory metadata was not supplied", "metaData");

					// ...or no value was supplied, generate an error
					if (metaDataObj.Value == null || metaDataObj.Value.Trim().Length == 0)
						throw new ArgumentException("Mandatory metadata must have a value", "metaData");
				}
			}
			// All checks run before UpdateImage, so a rejected call writes nothing.
			if (categories == null || categories.Count < 1)
				throw new ArgumentException("No categories was supplied", "categories");

			// do work

			ImageStoreNET.Classes.Data.DataFactory.Instance.UpdateImage(fileID, targetAlbumID, metaData, categories);
			// Runs after UpdateImage so the cached file entry is rebuilt from the updated data.
			ImageStoreNET.Classes.Data.DataFactory.Instance.UpdateCache(ImageStoreNET.Classes.Data.CachUpdateTypes.File, fileID);


		}
		#endregion
		#endregion

		#region Files
		#region GetFile
		/// <summary>
		/// Retrieves file the information of a certain file
		/// </summary>
		/// <param name="fileId">Id of the file to get information about</param>
		/// <returns>An IVFileData object containing the file information</returns>
		public static IVFileData GetFile(int fileId)
		{
			return GetFile(fileId, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves file the information of a certain file enforcing the given access level
		/// </summary>
		/// <param name="fileId">Id of the file to get information about</param>
		/// <returns>An IVFileData object containing the file information</returns>
		public static IVFileData GetFile(int fileId, IVAccessLevel accessLevel)
		{
			UserSid user;
			if (accessLevel == IVAccessLevel.IgnoreAccess)
			{
				user = SystemUser; // If access has been ignored always use the system user as enforcer
			}
			else
			{
				user = CurrentUser;
			}

			ImageStoreNET.Classes.Data.DataObject dataObject;
			ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject(fileId, out dataObject);
			if (dataObject == null)
			{
				throw new IVFileNotFoundException(String.Format("File with id {0} was not found", fileId));
			}
			IVFileData result = new IVFileData(dataObject);
			// The check is skipped only when the enforcer is the system user, which is what
			// IgnoreAccess selects above.
			if (user != SystemUser && !result.QueryDistinctAccess(IVAccessLevel.ReadAccess))
			{
				throw new IVAccessDeniedException(String.Format("Access was denied to file with id {0}", fileId));
			}
			return result;
		}
		#endregion GetFile

		#region GetFiles
		/// <summary>
		/// Retrieves the files under a specific album
		/// </summary>
		/// <param name="albumId">The id of the album to retrieve files from</param>
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <returns></returns>
		public static IVFileDataCollection GetFiles(int albumId, bool recursive)
		{
			return FindFilesWithCriteria(albumId, null, null, IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Retrieves the files under a specific album
		/// </summary>
		/// <param name="albumId">The id of the album to retrieve files from</param>
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <param name="accessLevel">The access level to enforce</param>
		/// <returns></returns>
		public static IVFileDataCollection GetFiles(int albumId, bool recursive, IVAccessLevel accessLevel)
		{
			return FindFilesWithCriteria(albumId, null, null, IVSearchConditions.Or, null, recursive, accessLevel);
		}
		#endregion GetFiles

		#region FindFiles
		/// <summary>
		/// Finds files using a number of criteria
		/// </summary>
		/// <param name="albumId">The id of the album to search, or -1 to search all</param>
		/// <param name="searchQuery">A simple text search query. Same as using the search toolbar in Image Store UI.</param>
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <returns></returns>
		public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive)
		{
			return FindFilesWithCriteria(albumId, searchQuery, null, IVSearchConditions.Or, null, recursive, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Finds files using a number of criteria
		/// </summary>
		/// <param name="albumId">The id of the album to search, or -1 to search all</param>
		/// <param name="searchQuery">A simple text search query. Same as using the search toolbar in Image Store UI.</param>
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <param name="accessLevel">The access level to enforce</param>
		/// <returns></returns>
		public static IVFileDataCollection FindFiles(int albumId, string searchQuery, bool recursive, IVAccessLevel accessLevel)
		{
			return FindFilesWithCriteria(albumId, searchQuery, null, IVSearchConditions.Or, null, recursive, accessLevel);
		}

		/// <summary>
		/// Finds files using a number of criteria
		/// </summary>
		/// <param name="albumId">The id of the album to search, or -1 to search all</param>
		/// <param name="searchQuery">A simple text search query. Same as using the search toolbar in Image Store UI.</param>
		/// <param name="categories">A list of categories to use in the search</param>
		/// <param name="categorySearchCondition">How to treat the selected categories. And means that all
		/// categories must match, Or means that at least one categories must match</param>
		/// <param name="metaData">A list representing metadatas and values to search </param>
		/// all metadatas must match. Mostly used as Exact search.
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <returns></returns>
		public static IVFileDataCollection FindFilesWithCriteria(int albumId, string searchQuery, IVCategoryCollection categories, IVSearchConditions categorySearchCondition, IVMetaDataCollection metaData, bool recursive)
		{
			return FindFilesWithCriteria(albumId, searchQuery, categories, categorySearchCondition, metaData, recursive, IVAccessLevel.ReadAccess);
		}

		/// <summary>
		/// Finds files using a number of criteria
		/// </summary>
		/// <param name="albumId">The id of the album to search, or -1 to search all</param>
		/// <param name="searchQuery">A simple text search query. Same as using the search toolbar in Image Store UI.</param>
		/// <param name="categories">A list of categories to use in the search</param>
		/// <param name="categorySearchCondition">How to treat the selected categories. And means that all
		/// categories must match, Or means that at least one categories must match</param>
		/// <param name="metaData">A list representing metadatas and values to search </param>
		/// all metadatas must match. Mostly used as Exact search.
		/// <param name="recursive">If True, subalbums will also be searched</param>
		/// <param name="accessLevel">The access level to enforce</param>
		/// <returns>An IVFileDataCollection containing all found files</returns>
		public static IVFileDataCollection FindFilesWithCriteria(int albumId, string searchQuery, IVCategoryCollection categories, IVSearchConditions categorySearchCondition, IVMetaDataCollection metaData, bool recursive, IVAccessLevel accessLevel)
		{
			UserSid user;
			// 1 is sent for Or and 0 for And. The cast below relies on SearchConditions having
			// those numeric values.
			int searchConditionAsInt = 1;
			if (accessLevel == IVAccessLevel.IgnoreAccess)
			{
				// Searching as the system user lets IgnoreAccess return files the current user
				// cannot read.
				user = SystemUser; // If access has been ignored always use the system user as enforcer
			}
			else
			{
				user = CurrentUser;
			}
			if (categorySearchCondition == IVSearchConditions.And)
			{
				searchConditionAsInt = 0;
			}
			ImageStoreNET.Classes.Data.DataObjectList images = null;
			// Only these ids are passed to GetImages; others such as 0, -2 or -3 fall through to
			// an empty list. The caller never receives null.
			if (albumId > 0 || albumId == -1 || albumId == -4) // Only album 1...n, -1 and -4 are allowed
			{
				images = ImageStoreNET.Classes.Data.DataFactory.Instance.GetImages(albumId, // AlbumId 
					ArchiveSearchOptions.NotArchived, // ArchiveSearchOptions option
					searchQuery, // Search query 
					categories, // Categories
					(ImageStoreNET.Classes.Data.SearchConditions)searchConditionAsInt, // Category SearchCondition
					metaData, // Metadata
					null, // Iptc
					null, // File starts with
					ImageStoreNET.Classes.Data.AddedBySearchOptions.Invalid, // Added by search option
					false, // slideshow
					false, // showDrafts 
					- 1, // max hits
					user, // User to check rights against
					recursive);// Recursive
			}
			if (images == null)
			{
				images = new ImageStoreNET.Classes.Data.DataObjectList();
			}
			return new IVFileDataCollection(images);
		}
		#endregion FindFiles
		#endregion Files
	}
}
