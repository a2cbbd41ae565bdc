/*
 * Presents an album's rights as an EPiServer AccessControlList. The constructor loads the album's
 * AlbumRights through DataFactory and adds one entry per user, converting each rights bitmask with
 * ConverToEPiRight. Save throws, so the list can only be read.
 */
using System;
using ImageStoreNET.Classes.Data;
using EPiServer.Security;

namespace ImageStoreNET.Developer.Core
{
    public class IVAccessControlList : EPiServer.Security.AccessControlList
    {
        private Album album;

        public IVAccessControlList(Album album)
        {
            this.album = album;

            AlbumRightsList aalist = DataFactory.Instance.GetAlbumRights(album.Id);

            foreach (AlbumRights aa in aalist)
            {
                base.Add(aa.UserID, ConverToEPiRight(aa.Rights));
            }
        }
    
        public override void Save()
        {
            throw new NotImplementedException("ImageVault does not support upload with Unified File System");
        }

        /// <summary>
        /// Only the Browse bit is mapped: a mask containing Browse gives Read, any other mask gives
        /// NoAccess.
        /// </summary>
        private AccessLevel ConverToEPiRight(int ivright)
        {
            AccessLevel epir = AccessLevel.NoAccess;
            if ((RightName.Browse & ivright) == RightName.Browse) epir = epir | AccessLevel.Read;
            return epir;
        }

        /// <summary>
        /// Maps each EPiServer level present in the mask onto one right bit, e.g. Read plus Edit
        /// gives Browse | WriteMetaData.
        /// </summary>
        private int ConvertFromEPiRight(int epiright)
        {
            int iv = 0;
            if (((int)AccessLevel.Edit & epiright) == (int)AccessLevel.Edit) iv = iv | RightName.WriteMetaData;
            if (((int)AccessLevel.Delete & epiright) == (int)AccessLevel.Delete) iv = iv | RightName.Delete;
            if (((int)AccessLevel.Create & epiright) == (int)AccessLevel.Create) iv = iv | RightName.Upload;
            if (((int)AccessLevel.Publish & epiright) == (int)AccessLevel.Publish) iv = iv | RightName.Construction;
            if (((int)AccessLevel.Read & epiright) == (int)AccessLevel.Read) iv = iv | RightName.Browse;

            return iv;
        }
    }
}
