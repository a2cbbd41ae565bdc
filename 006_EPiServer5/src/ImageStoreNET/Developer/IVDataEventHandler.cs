/*
 * Declares the delegate signature for handlers of events raised with IVDataEventArgs.
 */
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Developer
{
    public delegate void IVDataEventHandler(object source, IVDataEventArgs e);
}
