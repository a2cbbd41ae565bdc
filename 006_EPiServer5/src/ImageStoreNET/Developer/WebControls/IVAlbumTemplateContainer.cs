/*
 * Wraps one album as a naming container for templated album controls, exposing the album, its
 * indent and whether it has child albums.
 */
using System.Web.UI;

namespace ImageStoreNET.Developer.WebControls
{
    public class IVAlbumTemplateContainer : Control,INamingContainer
    {
        private Core.IVAlbumData _ivAlbum;

        public Core.IVAlbumData CurrentAlbum
        {
            get { return _ivAlbum; }
        }
        public int Indent
        {
            get { return _ivAlbum.Indent; }
        }

        public bool HasChildren
        {
            // Asks the data factory for the child albums on every read, because no result is
            // cached here.
            get { return IVDataFactory.GetChildAlbums(_ivAlbum.Id).Count > 0; }
        }

        public IVAlbumTemplateContainer(ImageStoreNET.Developer.Core.IVAlbumData album)
        {
            this._ivAlbum = album;
        }

    }
}
