/*
 * Delegate signature for handlers of file filter events raised with IVFileFilterEventArgs.
 */
namespace ImageStoreNET.Developer.WebControls
{
    public delegate void IVFileFilterEventHandler(object sender, ImageStoreNET.Developer.Filters.IVFileFilterEventArgs e);
}
