using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
    /// <summary>
    /// Exposes the event arguments which are used on the IVFileSetFilter event.
    /// </summary>
    public delegate void IVFileFilterEventHandler(object sender, ImageStoreNET.Developer.Filters.IVFileFilterEventArgs e);
}
