/*
 * Hands out the file system root as a directory handler: a new IVAlbumData built from the root
 * album id in _rootAlbum on each call.
 */
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using EPiServer.FileSystem.Handler;
using EPiServer.FileSystem;
using EPiServer.Enterprise;

namespace ImageStoreNET.Developer.Core
{
    public class IVFileSystem
	{
		
		#region Private Members

		private int _rootAlbum;

		#endregion

		#region Constructor 

		public IVFileSystem()
		{}

		#endregion


        public IDirectoryHandler GetRootDirectory()
        {
            return new IVAlbumData(_rootAlbum);
        }
    }
}
