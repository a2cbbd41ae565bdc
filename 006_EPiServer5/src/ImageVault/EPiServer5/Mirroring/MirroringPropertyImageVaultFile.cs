/*
 * Reads and rewrites the raw value of an ImageVault file property during EPiServer mirroring. The
 * raw value starts with a file id. After export, the value also holds an "exp:" marker followed by
 * a virtual path and file name. Whether that marker is present decides IsExported and IsImported,
 * which are always opposite. The conversion-format and storage-type members return defaults or the
 * property unchanged.
 */
using System;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using System.IO;
using Se.AlteTec;
using ImageStoreNET.Classes.Handlers;

namespace ImageVault.EPiServer5.Mirroring
{
	class MirroringPropertyImageVaultFile : IMirroringProperty
	{
		#region IMirroringProperty Members

		public DataObject GetDataObject( RawProperty rawProperty )
		{
			DataObject dataObject = null;
			int id = -1;
			int.TryParse( rawProperty.Value, out id );
			if( id != -1 )
			{
				DataFactory.Instance.GetDataObject( id, out dataObject );
			}

			return dataObject;
		}
		public FileInfo GetExportingFile( RawProperty rawProperty )
		{
			FileInfo file = null;
			int id = -1;
			int.TryParse( rawProperty.Value, out id );
			if( id != -1 )
			{
				// Builds a URL for the id and lets PluginStartup.ParseUrlAndGetImage find the file
				// on disk.
				UrlBuilder ub = UrlBuilder.Create();
				ub.Id = id;
				file = ImageStoreNET.PluginStartup.ParseUrlAndGetImage( ub.ToString() );
			}

			return file;
		}


		public string GetVirtualFilename( RawProperty rawProperty )
		{
			string rawValue = rawProperty.Value;
			// Takes everything after the last "exp:"; for example, "123~exp:/Mirror/a.jpg" gives
			// "/Mirror/a.jpg".
			string v = rawValue.Substring( rawValue.LastIndexOf( "exp:" ) + 4 );

			return v;
		}

		public RawProperty SetNewId( RawProperty rawProperty, string newId )
		{
			rawProperty.Value = newId;
			return rawProperty;
		}


		public bool IsImported( RawProperty rawProperty )
		{
			return false == rawProperty.Value.Contains( "exp:" );
		}

		public bool IsExported( RawProperty rawProperty )
		{
			return rawProperty.Value.Contains( "exp:" );
		}



		public RawProperty SetImageFileName( RawProperty rawProperty, string filename )
		{
			string rawPropertyValue = rawProperty.Value;
			if( null != rawPropertyValue )
			{
				// Rebuilding path and setting virtual path
				if( rawPropertyValue.Contains( "exp:" ) )
				{
					// Cuts one character before the marker as well, dropping the "~"; for example,
					// "123~exp:/old/a.jpg" becomes "123", and the new path is then appended after
					// "~exp:".
					rawPropertyValue = rawPropertyValue.Substring( 0, rawPropertyValue.IndexOf( "exp:" ) - 1 );
				}
				rawProperty.Value = rawPropertyValue + "~exp:" + UriUtil.EnsureSlashAtEnd( DataFactory.Instance.MirroringVirtualPath ) + filename;

			}

			return rawProperty;
		}

		/// <summary>
		/// No storage type is read from the raw value, so the enum's default is returned.
		/// </summary>
		public ImageStorageTypes GetImportImageStorageTypes( RawProperty rawProperty )
		{
			return default( ImageStorageTypes );
		}

		public ConversionFormat GetExportConversionFormat( RawProperty rawProperty )
		{
			return null;
		}

		public RawProperty SetImportConversionFormat( RawProperty rawProperty, int formatId )
		{
			return rawProperty;
		}

		public RawProperty Initialize( object sender, TransformPropertyEventArgs e )
		{
			return e.PropertySource;
		}
		#endregion
	}
}
