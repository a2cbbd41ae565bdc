namespace ImageStoreNET.Developer.Core
{
    using System;
    using System.Security.Permissions;
    using EPiServer.Security;
	using ImageStoreNET;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.CMS.EPiServerInterfaces;

	/// <summary>
	/// Access control list built from the rights of an album.
	/// </summary>
	public class IVAccessControlList : AccessControlList {
        /// <summary>
        /// Kept for the instance's lifetime but not read by the shown members.
        /// </summary>
        private Album album;

		/// <summary>
		/// Constructor for the IVAccessControlList.
		/// Loads the rights of the album.
		/// </summary>
		public IVAccessControlList(Album album) {
            this.album = album;
			// Each AlbumRights row becomes one entry, so an album with no rights rows gives an
			// empty list.
			AlbumRightsList acl = DataFactory.Instance.GetAlbumRights(album.Id);
		    foreach (AlbumRights rights in acl) {
                string user = rights.Username;
                AccessControlEntry entry = new AccessControlEntry(user, ConverToEPiRight(rights.Rights));
                Add(entry);
        
            }
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void Save() {
            // Since "sender" is an album and there can be multiple other albums as sender,
            // we can not use this function to save to database (unfortunately).
            throw new NotImplementedException("ImageVault does not support upload with Unified File System");
		} // public void Save() {

        /// <summary>
        /// Only the read bit is mapped. Every other bit is ignored, so the result is always Read or
        /// NoAccess.
        /// </summary>
        private AccessLevel ConverToEPiRight(int ivright) {
            AccessLevel retVal = AccessLevel.NoAccess;
            if ((ivright & (int)DatabaseValues.READRIGHTS) == (int)DatabaseValues.READRIGHTS) {
                retVal |= AccessLevel.Read;
            }
            return retVal;
        }

    } // public class IVAccessControlList: AccessControlList {
} // namespace ImageStoreNET.Developer.Core
