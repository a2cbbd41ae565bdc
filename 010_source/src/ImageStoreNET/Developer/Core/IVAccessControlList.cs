/*
 * Builds an EPiServer access control list from the rights stored for one album, so EPiServer code
 * can check album access. The constructor reads each rights entry of the album, resolves its
 * username to an EPiServer Sid, and adds that Sid's ID with the rights translated by
 * ConverToEPiRight. Only the read bit survives that translation. Save always throws, so the
 * entries live only in this object.
 */
using System;
using EPiServer;
using EPiServer.Util;
using EPiServer.Security;
using EPiServer.Collections;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	/// <summary>
	/// Summary description for IVAccessControlList.
	/// </summary>
	public class IVAccessControlList : EPiServer.Security.AccessControlList
	{

        private Album album;

        public IVAccessControlList(Album album)
        {
            this.album = album;

            ImageStoreNET.Classes.Data.AlbumRightsList rightsAllUsers =
				ImageStoreNET.Classes.Data.DataFactory.Instance.GetAlbumRights(album.Id);

            foreach (ImageStoreNET.Classes.Data.AlbumRights alright in rightsAllUsers)
            {
                // Rights entries are keyed by username, so the Sid is looked up by name to get the
                // numeric ID that the base list is indexed by.
                EPiServer.DataAbstraction.Sid sid = EPiServer.DataAbstraction.Sid.Load(alright.Username);
                base.Add(sid.ID, ConverToEPiRight(alright.Rights));
            }
        }


        public override void Save()
        {
            // Any call to persist this list ends in this exception.
            throw new NotImplementedException("ImageVault does not support upload with Unified File System");
        }




        /// <summary>
        /// Conver ImageVault access right to EPiServer access level 
        /// </summary>
        /// <param name="ivright"></param>
        /// <returns></returns>
        private AccessLevel ConverToEPiRight(int ivright)
        {
            // Starts with no access, so the result is either Read or an empty level. For example,
            // 17 has the 16 bit set and gives Read, while 1 gives an empty level.
            AccessLevel epiright = (int)0;
            //ImageVault  (ACCESS_READ	= 16; MANAGE_ALBUM_PERMISSIONS = 1)   EPiServer(AccessLvel > Read = 1)
            if ((ivright & 16) == 16)
            {
                epiright = epiright | AccessLevel.Read;
            }
            return epiright;
        }


        /// <summary>
        /// Convert an EPiServer access level into ImageVault access right 
        /// </summary>
        /// <param name="epiright"></param>
        /// <returns></returns>
        private int ConvertFromEPiRight(int epiright)
        {
            // Each of the five EPiServer flags checked below adds one bit. For example, Read
            // combined with Edit gives 16 | 4 = 20, and any other flag adds nothing.
            int ivright = 0;

            //ImageVault  (ACCESS_READ	= 16; MANAGE_ALBUM_PERMISSIONS = 1)   EPiServer(AccessLvel > Read = 1)
            int EpiAccessRead = (int)AccessLevel.Read;
            int EpiAccessCreate = (int)AccessLevel.Create;
            int EpiAccessEdit = (int)AccessLevel.Edit;
            int EpiAccessDelete = (int)AccessLevel.Delete;
            int EpiAccessPublish = (int)AccessLevel.Publish;

            if ((epiright & EpiAccessEdit) == EpiAccessEdit)
            {
                ivright = ivright | 4;
            }
            if ((epiright & EpiAccessDelete) == EpiAccessDelete)
            {
                ivright = ivright | 8;
            }
            if ((epiright & EpiAccessCreate) == EpiAccessCreate)
            {
                ivright = ivright | 2;
            }
            if ((epiright & EpiAccessPublish) == EpiAccessPublish)
            {
                ivright = ivright | 1;
            }
            if ((epiright & EpiAccessRead) == EpiAccessRead)
            {
                ivright = ivright | 16;
            }
            return ivright;
        }
	}
}
