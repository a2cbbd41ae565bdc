/*
 * Event data that carries an album collection to filter handlers; the collection is fixed at
 * construction, read-only through Albums, and null when built without arguments.
 */
using System;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.Filters
{
    public class IVAlbumFilterEventArgs : EventArgs
    {
        private IVAlbumDataCollection _albums;
        public IVAlbumDataCollection Albums
        {
            get { return _albums; }
        }

        public IVAlbumFilterEventArgs()
            : this(null)
        {
        }
        
        public IVAlbumFilterEventArgs(IVAlbumDataCollection albums)
        {
            this._albums = albums;
        }
    }
}
