/*
 * Delegate for handlers that receive IVFileFilterEventArgs along with the sender.
 */
using ImageStoreNET.Developer.Filters;

namespace ImageStoreNET.Developer.WebControls
{
    public delegate void IVFileFilterEventHandler(object sender, IVFileFilterEventArgs e);
}
