using EPiServer;
using EPiServer.Core;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Developer;

namespace ImageVault.EPiServer4
{
    /// <summary>
    /// Forwards every IIVEventFactory callback to the matching static raiser on IVDataFactory, so
    /// handlers subscribed there receive it. The arguments are neither changed nor filtered. Any
    /// exception thrown by a handler reaches the caller.
    /// </summary>
    public class EventFactoryImpl : IIVEventFactory
    {
        #region IIVEventFactory Members

        /// <summary>
        /// Event factory for file deletions. It calls the function 
        /// in the Interface IIVEventFactory.
        /// It converts the eventArgs to IVFileEventArgs and also and call 
        /// the function in the IVDataFactory.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void DeleteFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnDeleteFileEvent(eventArgs);
        }

        /// <summary>
        /// A method before a file is uploaded via the Upload Control
        /// </summary>
        /// <param name="eventArgs"></param>
        public void UploadFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnUploadFileEvent(eventArgs);
        }

        /// <summary>
        /// Event method before adding a file
        /// </summary>
        /// <param name="eventArgs"></param>
        public void BeforeAddFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnBeforeAddFileEvent(eventArgs);
        }

        /// <summary>
        /// Event method after adding a file
        /// </summary>
        /// <param name="eventArgs"></param>
        public void AfterAddFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnAfterAddFileEvent(eventArgs);
        }

        /// <summary>
        /// Event method before updating a file.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void BeforeUpdateFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnBeforeUpdateFileEvent(eventArgs);
        }

        /// <summary>
        /// Event metho after updating a file.
        /// </summary>
        /// <param name="eventArgs"></param>
        public void AfterUpdateFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnAfterUpdateFileEvent(eventArgs);
        }

        /// <summary>
        /// Event called in Interface IIVEventFactory after deleting an album
        /// </summary>
        /// <param name="eventArgs"></param>
        public void DelteAlbum(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnDeleteAlbumEvent(eventArgs);
        }

        /// <summary>
        /// Event called in Interface IIVEventFactory after creating an album
        /// </summary>
        /// <param name="eventArgs"></param>
        public void NewAlbum(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnNewAlbumEvent(eventArgs);
        }

        /// <summary>
        /// Event called it Interface IIVEventFactory after updating an album
        /// </summary>
        /// <param name="eventArgs"></param>
        public void UpdateAlbum(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnUpdateAlbumEvent(eventArgs);
        }

        /// <summary>
        /// Forwarded like the other file events, with the same argument object.
        /// </summary>
        public void BeforeInsertFile(IVDataEventArgs eventArgs)
        {
            IVDataFactory.OnBeforeInsertFile(eventArgs);
        }

        /// <summary>
        /// The conversion events use their own argument types, so handlers can act on the
        /// conversion before and after it runs.
        /// </summary>
        public void BeforeConversion(IVBeforeConversionEventArgs eventArgs)
        {
            IVDataFactory.OnBeforeConversion(eventArgs);
        }

        public void AfterConversion(IVAfterConversionEventArgs eventArgs)
        {
            IVDataFactory.OnAfterConversion(eventArgs);
        }

        #endregion
    }
}
