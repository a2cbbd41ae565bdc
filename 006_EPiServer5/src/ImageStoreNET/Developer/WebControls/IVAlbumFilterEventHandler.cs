/*
 * Delegate for handlers that receive IVAlbumFilterEventArgs along with the sender.
 */
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
    public delegate void IVAlbumFilterEventHandler(object sender, IVAlbumFilterEventArgs e);
}
