/*
 * Delegate signature for handlers of album filter events raised with IVAlbumFilterEventArgs.
 */
namespace ImageStoreNET.Developer.WebControls
{
    public delegate void IVAlbumFilterEventHandler(object sender, ImageStoreNET.Developer.Filters.IVAlbumFilterEventArgs e);
}
