/*
 * Implements IIVEventFactory by forwarding each file, album and conversion callback to the
 * matching static On method of IVDataFactory. The event arguments are passed through unchanged and
 * nothing is added. Any ordering, cancelling or handling comes from IVDataFactory and whoever
 * calls these methods.
 */
using EPiServer.Core;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;

namespace ImageVault.EPiServer5
{
	public class EventFactoryImpl : IIVEventFactory
	{
		#region IIVEventFactory Members

		public void DeleteFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnDeleteFileEvent( eventArgs );
		}

		public void UploadFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnUploadFileEvent( eventArgs );
		}

		public void BeforeAddFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnBeforeAddFileEvent( eventArgs );
		}

		public void AfterAddFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnAfterAddFileEvent( eventArgs );
		}

		public void BeforeUpdateFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnBeforeUpdateFileEvent( eventArgs );
		}

		public void AfterUpdateFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnAfterUpdateFileEvent( eventArgs );
		}

		public void DelteAlbum(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnDeleteAlbumEvent( eventArgs );
		}

		public void NewAlbum(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnNewAlbumEvent( eventArgs );
		}

		public void UpdateAlbum(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnUpdateAlbumEvent( eventArgs );
		}

		public void BeforeInsertFile(IVDataEventArgs eventArgs)
		{
			IVDataFactory.OnBeforeInsertFile(eventArgs);
		}

		/// <summary>
		/// The conversion callbacks take their own argument types rather than IVDataEventArgs, and
		/// these are passed on as they are.
		/// </summary>
		public void BeforeConversion(IVBeforeConversionEventArgs args)
		{
			IVDataFactory.OnBeforeConversion(args);
		}

		public void AfterConversion(IVAfterConversionEventArgs args)
		{
			IVDataFactory.OnAfterConversion(args);
		}

		#endregion
	}
}
