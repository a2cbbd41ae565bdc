using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ImageStoreNET.Classes.Data.Cache;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Data;
using Se.AlteTec.IO;
using WebSupergoo.ImageGlue6;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The members the edit-mode screens call: their settings, the logged on session, the active order, the album
    /// tree with its counts, the image list of the upload album, moving a file, changing an original and the formats
    /// of a file.
    /// </summary>
    public partial class DataFactory
    {
        /// <summary>
        /// Made on first use and kept.
        /// </summary>
        private IIVEventFactory _iIVEventFactory;

        #region Settings

        /// <summary>
        /// The version of ImageVault (the version of this assembly)
        /// </summary>
        public string ImageVaultVersion
        {
            // This is the assembly version, not the file version.
            get { return typeof( DataFactory ).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// True when the editors upload with the old ActiveX component (UseOldActiveXUploadComponent)
        /// </summary>
        public bool UseOldActiveXUploadComponent
        {
            get { return GetBoolSetting( "UseOldActiveXUploadComponent", false ); }
        }

        /// <summary>
        /// True when the editors may switch between the ActiveX component and the form upload (AllowOldActiveXUploadComponentToggle)
        /// </summary>
        public bool AllowOldActiveXUploadComponentToggle
        {
            get { return GetBoolSetting( "AllowOldActiveXUploadComponentToggle", false ); }
        }

        /// <summary>
        /// True when the second version of the Silverlight upload control is used (UseSilverlightUploadControlV2)
        /// </summary>
        public bool UseSilverlightUploadControlV2
        {
            get { return GetBoolSetting( "UseSilverlightUploadControlV2", false ); }
        }

        /// <summary>
        /// True when the link editor offers EPiServer's own image selector beside ImageVault (EnableEPiImageSelector)
        /// </summary>
        public bool EnableEPiImageSelector
        {
            get { return GetBoolSetting( "EnableEPiImageSelector", false ); }
        }

        /// <summary>
        /// True when the editors may give a file a new original (EnableOriginalChange)
        /// </summary>
        public bool EnableOriginalChange
        {
            // Unlike the settings above, this one defaults to true.
            get { return GetBoolSetting( "EnableOriginalChange", true ); }
        }

        /// <summary>
        /// The number of columns the categories are shown in by the advanced search (NumberOfCategoryCollumnsInAdvancedSearch)
        /// </summary>
        public int NumberOfCategoryCollumnsInAdvancedSearch
        {
            get { return ConfigReader.GetInt( "NumberOfCategoryCollumnsInAdvancedSearch", 3 ); }
        }

        /// <summary>
        /// Where the desktop client is deployed from (ClientDeployURL), by default the site's ImageStoreNET/Client/
        /// </summary>
        public string ClientDeployURL
        {
            get
            {
                string url = GetStringSetting( "ClientDeployURL" );
                // The default is appended to ApplicationBasePath with no separator added.
                return url.Length > 0 ? url : ApplicationBasePath + "ImageStoreNET/Client/";
            }
        }

        /// <summary>
        /// The folder of the image web services (WebServiceURL, without the ending "/"), by default the site's ImageStoreNET/WS
        /// </summary>
        public string WebServiceURL
        {
            get
            {
                string url = GetStringSetting( "WebServiceURL" );
                return ( url.Length > 0 ? url : ApplicationBasePath + "ImageStoreNET/WS" ).TrimEnd( '/' );
            }
        }

        /// <summary>
        /// The virtual path of the originals' folder (ImageStoreImageDBVirtual), by default the site's ImageStoreNET/Data/ImageDB/
        /// </summary>
        public string ImageStoreImageDBVirtual
        {
            get
            {
                string path = GetStringSetting( "ImageStoreImageDBVirtual" );
                return path.Length > 0 ? path : ApplicationBasePath + "ImageStoreNET/Data/ImageDB/";
            }
        }

        /// <summary>
        /// The height of the icon thumbnails
        /// </summary>
        public int IconThumbnailHeight
        {
            // Throws ApplicationException when the system format is missing.
            get { return IconThumbnailFormat.Height; }
        }

        /// <summary>
        /// The height of the small thumbnails
        /// </summary>
        public int SmallThumbnailHeight
        {
            get { return SmallThumbnailFormat.Height; }
        }

        /// <summary>
        /// The events of the CMS that the screens raise (uploads, changed originals)
        /// </summary>
        public IIVEventFactory IIVEventFactory
        {
            get
            {
                if ( _iIVEventFactory == null )
                {
                    // Created once by the name "EventFactoryImpl" and then reused.
                    _iIVEventFactory = CreateCmsImplementation<IIVEventFactory>( "EventFactoryImpl" );
                }
                return _iIVEventFactory;
            }
        }

        /// <summary>
        /// The image effects that conversion formats may apply (IS_ImageEffects)
        /// </summary>
        public List<ImageEffect> AllImageEffects
        {
            get
            {
                // Every get reads the database and returns a new list, so keep the result rather
                // than reading the property in a loop.
                List<ImageEffect> effects = new List<ImageEffect>();
                PrepareSqlUtil( "SELECT EffectId, Name, Type, Xml FROM IS_ImageEffects ORDER BY Name", delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        ImageEffect effect = new ImageEffect();
                        effect.EffectId = sqlUtil.GetInt32( "EffectId" );
                        effect.Name = sqlUtil.GetString( "Name" );
                        effect.Type = sqlUtil.GetString( "Type" );
                        effect.Xml = sqlUtil.GetString( "Xml" );
                        effects.Add( effect );
                    }
                } );
                return effects;
            }
        }

        #endregion

        #region Sessions and orders

        #endregion

        #region Albums and images

        /// <summary>
        /// The conversion formats that the albums of all the files have in common
        /// </summary>
        public ConversionFormatList GetMutualConversionFormats( DataObjectList dataObjects )
        {
            // Null until the first album is seen, so that album's formats become the starting set.
            ConversionFormatList mutual = null;
            List<int> albumIds = new List<int>();
            foreach ( DataObject dataObject in dataObjects )
            {
                // Each album is looked up once, however many of its files are in the list.
                if ( albumIds.Contains( dataObject.AlbumId ) )
                {
                    continue;
                }
                albumIds.Add( dataObject.AlbumId );
                ConversionFormatList albumFormats = new ConversionFormatList();
                GetConversionFormats( albumFormats, dataObject.AlbumId );
                if ( mutual == null )
                {
                    mutual = albumFormats;
                    continue;
                }
                // The loop runs backwards so that RemoveAt doesn't shift entries not yet checked.
                // One album with no formats empties the result.
                for ( int i = mutual.Count - 1; i >= 0; i-- )
                {
                    if ( albumFormats.GetConversionFormatByConversionFormatId( mutual[i].ConversionFormatId ) == null )
                    {
                        mutual.RemoveAt( i );
                    }
                }
            }
            // An empty file list gives an empty list.
            return mutual ?? new ConversionFormatList();
        }

        #endregion

        #region Originals

        /// <summary>
        /// The format of a file: as ImageGlue reads it, else its extension (never null)
        /// </summary>
        public string GetImageFormat( string filename )
        {
            // Without an ImageGlue format, the extension is used with its case kept: "photo.JPG"
            // gives "JPG", and a name with no extension gives "".
            string format = GetImageGlueFormat( filename );
            if ( format == null )
            {
                format = Path.GetExtension( filename ).TrimStart( '.' );
            }
            return format;
        }

        #endregion
    }
}
