using System.Web.UI;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// Container of the IVAlbumData class, used in templated user controls
    /// </summary>
    public class IVAlbumTemplateContainer : Control, INamingContainer
    {
        Core.IVAlbumData _ivAlbum;

        /// <summary>
        /// The current album
        /// </summary>
        public Core.IVAlbumData CurrentAlbum
        {
            get
            {
                return _ivAlbum;
            }
        }

        /// <summary>
        /// The indenting of the current album in the tree structure
        /// </summary>
        public int Indent
        {
            get
            {
                return _ivAlbum.Indent;
            }
        }

        public bool HasChildren
        {
            get
            {
                // Queries the child albums on every access. Nothing is cached, so each read
                // repeats the lookup.
                return IVDataFactory.GetChildAlbums(_ivAlbum.Id).Count > 0;
            }
        }

        public IVAlbumTemplateContainer(Core.IVAlbumData album)
        {
            _ivAlbum = album;
        }
    }
}
