/*
 * Exposes an album tree as a file system: Init reads the root album id from the handler
 * configuration's "AlbumId" custom setting, and GetRootDirectory wraps that id in an IVAlbumData.
 * Init must run first, or the root is built from album id 0.
 */
using System;
using EPiServer.FileSystem.Handler;
using EPiServer.FileSystem;

namespace ImageStoreNET.Developer.Core
{
    public class IVFileSystem : IFileSystem
    {
        int _rootAlbum;

        #region IFileSystem Members

        public void Init(HandlerConfiguration config)
        {
            if (config.CustomSettings["AlbumId"] == null)
                throw new ArgumentNullException("Root album for IVFileSystem has not been set in web.config");
            // int.Parse throws if the configured value is not a whole number.
            _rootAlbum = int.Parse(config.CustomSettings["AlbumId"].ToString());
        }

        public IDirectoryHandler GetRootDirectory()
        {
            return new IVAlbumData(_rootAlbum);
        }

        public UnifiedSearchHitCollection Search(IDirectoryHandler dir, UnifiedSearchQuery query)
        {
            // Search always throws, for any directory or query.
            throw new ApplicationException(query.Path + " does not support searching");
        }

        #endregion
    }
}
