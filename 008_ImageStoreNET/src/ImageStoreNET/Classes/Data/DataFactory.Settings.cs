using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ImageStoreNET.CMS.EPiServerInterfaces;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.Web;
using Se.Beldavia.EPiServer.Data;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// The settings, folders, connection and CMS implementations of DataFactory. The settings come from the
    /// ImageVault section of web.config and, for those the section does not hold, from IS_SystemSettings.
    /// </summary>
    public partial class DataFactory
    {
        private const string ConfigSectionName = "se.beldavia.epiServer.extensions/imageVault";
        private const string CmsImplementationNamespace = "ImageVault.EPiServer4";
        private const string WebServerPathToken = "$webServerPath$";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger( typeof( DataFactory ) );
        private static readonly object _configLock = new object();
        private static ImageVaultConfigurationHandler _configReader;

        private IConfig _iConfig;
        private IPage _iPage;
        private Guid _databaseGuid = Guid.Empty;

        private DataFactory()
        {
        }

        /// <summary>
        /// The one DataFactory of the application
        /// </summary>
        public static DataFactory Instance
        {
            get
            {
                // The second check inside the lock stops two threads that both saw null from each
                // creating a DataFactory. The same lock guards ConfigReader, and neither holder
                // takes the other, so they cannot deadlock.
                if ( _instance == null )
                {
                    lock ( _configLock )
                    {
                        if ( _instance == null )
                        {
                            _instance = new DataFactory();
                        }
                    }
                }
                return _instance;
            }
        }

        #region Configuration

        /// <summary>
        /// The ImageVault section of web.config, or null when there is none
        /// </summary>
        private static ImageVaultConfigurationSection ConfigSection
        {
            // The as cast gives null both when the section is missing and when it is of another
            // type.
            get { return ConfigurationManager.GetSection( ConfigSectionName ) as ImageVaultConfigurationSection; }
        }

        /// <summary>
        /// Reads a setting from the configuration section, else from the settings kept in the database
        /// </summary>
        internal static ImageVaultConfigurationHandler ConfigReader
        {
            get
            {
                if ( _configReader == null )
                {
                    lock ( _configLock )
                    {
                        // Checked again under the lock for the same reason as in Instance: only
                        // one handler is ever created.
                        if ( _configReader == null )
                        {
                            _configReader = new ImageVaultConfigurationHandler();
                        }
                    }
                }
                return _configReader;
            }
        }

        private static bool GetBoolSetting( string key, bool defaultValue )
        {
            return StringUtil.ToBool( ConfigReader.GetString( key ), defaultValue );
        }

        private static string GetStringSetting( string key )
        {
            // The empty string is the default rather than null, because callers use Length, Split
            // and TrimEnd on the result.
            return ConfigReader.GetString( key, string.Empty );
        }

        /// <summary>
        /// The remote sites whose caches are told of changes (RemoteSites of the configuration section)
        /// </summary>
        public RemoteSitesConfigurationElementCollection RemoteSites
        {
            get
            {
                ImageVaultConfigurationSection section = ConfigSection;
                // A new empty collection is returned rather than null, so callers can loop over it
                // without a check.
                return section == null || section.RemoteSites == null ? new RemoteSitesConfigurationElementCollection() : section.RemoteSites;
            }
        }

        /// <summary>
        /// The id of the ImageVault database (IS_GlobalSettings), which sites sharing the database have in common
        /// </summary>
        public Guid DatabaseGuid
        {
            get
            {
                // Guid.Empty means "not read yet". When IS_GlobalSettings has no DatabaseGuid row,
                // the field stays empty and the query runs again on every call.
                if ( _databaseGuid == Guid.Empty )
                {
                    PrepareSqlUtil( "SELECT [Value] FROM IS_GlobalSettings WHERE [Key] = 'DatabaseGuid'", delegate( SqlUtil sqlUtil )
                    {
                        if ( sqlUtil.Read() )
                        {
                            // The stored value must be in a form the Guid constructor parses, or a
                            // FormatException leaves the field unset.
                            _databaseGuid = new Guid( sqlUtil.GetString( "Value" ) );
                        }
                    } );
                }
                return _databaseGuid;
            }
        }

        /// <summary>
        /// Prefix of this site in the used-images records (SitePrefix)
        /// </summary>
        public string SitePrefix
        {
            get { return GetStringSetting( "SitePrefix" ); }
        }

        /// <summary>
        /// Prefix of the user names of this site (UserPrefix)
        /// </summary>
        public string UserPrefix
        {
            get { return GetStringSetting( "UserPrefix" ); }
        }

        /// <summary>
        /// Minutes browsers may keep an image, 0 for no Expires header
        /// </summary>
        public int ImagesExpiresInMinutes
        {
            get { return ConfigReader.GetInt( "ImagesExpiresInMinutes", 0 ); }
        }

        /// <summary>
        /// True when nothing is to be cached
        /// </summary>
        public bool DisableCache
        {
            get { return GetBoolSetting( "DisableCache", false ); }
        }

        /// <summary>
        /// True when image URLs are made in the old /ImageVault/Images/ form
        /// </summary>
        public bool UseLegacyUrls
        {
            get { return GetBoolSetting( "UseLegacyUrls", false ); }
        }

        /// <summary>
        /// Minutes a converted data object stays in the cache without being used
        /// </summary>
        public int ConvertedDataObjectsCacheTimeout
        {
            get { return ConfigReader.GetInt( "ConvertedDataObjectsCacheTimeout", 60 ); }
        }

        /// <summary>
        /// The MAXDOP of the search queries, or null to leave it to the server
        /// </summary>
        public int? MaxDegreeOfParallelism
        {
            get
            {
                // -1 stands for "not set". Any negative value gives null, while 0 is passed on as
                // 0.
                int value = ConfigReader.GetInt( "MaxDegreeOfParallelism", -1 );
                if ( value < 0 )
                {
                    return null;
                }
                return value;
            }
        }

        /// <summary>
        /// True when downloads are named as the uploaded file
        /// </summary>
        public bool UseOriginalFilenameAsContentDisposition
        {
            get { return GetBoolSetting( "UseOriginalFilenameAsContentDisposition", false ); }
        }

        /// <summary>
        /// True when the id is added to the name of a download
        /// </summary>
        public bool AddIdToContentDisposition
        {
            get { return GetBoolSetting( "AddIdToContentDisposition", false ); }
        }

        /// <summary>
        /// Width of the icon of a file link
        /// </summary>
        public int LinkIconWidth
        {
            get { return ConfigReader.GetInt( "LinkIconWidth", 16 ); }
        }

        /// <summary>
        /// Height of the icon of a file link
        /// </summary>
        public int LinkIconHeight
        {
            get { return ConfigReader.GetInt( "LinkIconHeight", 16 ); }
        }

        /// <summary>
        /// True when images on pages may be larger than MaxImageWidth and MaxImageHeight
        /// </summary>
        public bool AllowOverrideMaxImageSize
        {
            get { return GetBoolSetting( "AllowOverrideMaxImageSize", false ); }
        }

        /// <summary>
        /// Largest height of an image shown on a page, 0 for no limit
        /// </summary>
        public int MaxImageHeight
        {
            get { return ConfigReader.GetInt( "MaxImageHeight", 0 ); }
        }

        /// <summary>
        /// Largest width of an image shown on a page, 0 for no limit
        /// </summary>
        public int MaxImageWidth
        {
            get { return ConfigReader.GetInt( "MaxImageWidth", 0 ); }
        }

        /// <summary>
        /// Days a file stays in the upload album, 0 to keep it there
        /// </summary>
        public int DaysToKeepImagesInUpload
        {
            get { return ConfigReader.GetInt( "DaysToKeepImagesInUpload", 0 ); }
        }

        /// <summary>
        /// JPEG quality of conversions whose format gives none
        /// </summary>
        public int DefaultImageCompressionQuality
        {
            get { return ConfigReader.GetInt( "DefaultImageCompressionQuality", 85 ); }
        }

        /// <summary>
        /// Days a finished order is kept, 0 to keep it
        /// </summary>
        public int FinishedOrdersRemoveAfterDays
        {
            get { return ConfigReader.GetInt( "FinishedOrdersRemoveAfterDays", 0 ); }
        }

        /// <summary>
        /// Folder the file list job writes to
        /// </summary>
        public string FileListExportPath
        {
            get { return ExpandPath( GetStringSetting( "FileListExportPath" ) ); }
        }

        /// <summary>
        /// Comma separated extensions of the files the file list job lists, empty for all
        /// </summary>
        public string FileListIncludeExtensions
        {
            get { return GetStringSetting( "FileListIncludeExtensions" ); }
        }

        /// <summary>
        /// Folder the import job imports from, one sub folder per user
        /// </summary>
        public string ImportFolder
        {
            get { return ExpandPath( GetStringSetting( "ImportFolder" ) ); }
        }

        /// <summary>
        /// Extensions (without dot) of the files that are never converted
        /// </summary>
        public StringList NoneConvertableFileTypes
        {
            get
            {
                StringList list = new StringList();
                // Both ',' and ';' separate entries. Blank entries are skipped, and a leading dot
                // and the case are dropped. Example: " .JPG; png,," gives "jpg" and "png". An
                // unset setting gives an empty list.
                foreach ( string extension in GetStringSetting( "NoneConvertableFileTypes" ).Split( ',', ';' ) )
                {
                    if ( extension.Trim().Length > 0 )
                    {
                        list.Add( extension.Trim().TrimStart( '.' ).ToLower() );
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Folder images of mirrored pages are copied to
        /// </summary>
        public string MirroringPhysicalPath
        {
            get { return ExpandPath( GetStringSetting( "MirroringPhysicalPath" ) ); }
        }

        /// <summary>
        /// URL of MirroringPhysicalPath
        /// </summary>
        public string MirroringVirtualPath
        {
            get { return GetStringSetting( "MirroringVirtualPath" ); }
        }

        /// <summary>
        /// True when albums may have a size limit
        /// </summary>
        public bool EnableAlbumSizeRestriction
        {
            get { return GetBoolSetting( "EnableAlbumSizeRestriction", false ); }
        }

        /// <summary>
        /// True when files may be saved without their mandatory categories
        /// </summary>
        public static bool MandatoryCategoriesDisabled
        {
            // Static because it only uses static members, so it can be read without Instance.
            get { return GetBoolSetting( "MandatoryCategoriesDisabled", false ); }
        }

        /// <summary>
        /// The sender of the mails ImageVault sends
        /// </summary>
        private string EmailFromAdress
        {
            get
            {
                string address = GetStringSetting( "EmailFromAdress" );
                // An unset sender falls back to a fixed local address, so a mail always has a
                // From.
                return address.Length > 0 ? address : "imagevault@localhost";
            }
        }

        #endregion

        #region Paths and folders

        /// <summary>
        /// The virtual path of the web application, ending with "/"
        /// </summary>
        public string ApplicationBasePath
        {
            get { return JScriptUtil.ApplicationBasePath; }
        }

        /// <summary>
        /// The virtual root of the CMS site, ending with "/"
        /// </summary>
        public string EPsRootDir
        {
            get { return IConfig.RootDir(); }
        }

        /// <summary>
        /// The image shown where no image is chosen
        /// </summary>
        public static string NoImageUrl
        {
            // Goes through Instance so it can be called from static code.
            get { return Instance.IConfig.RootDir() + "ImageStoreNET/Images/noimage.gif"; }
        }

        /// <summary>
        /// The path with $webServerPath$ replaced by the site's folder, in the separators of this system
        /// </summary>
        private string ExpandPath( string path )
        {
            // Empty or null is returned as it is, before Path.GetFullPath, which throws on an
            // empty path. An unset path setting thus stays empty rather than turning into the
            // current folder.
            if ( string.IsNullOrEmpty( path ) )
            {
                return path;
            }
            // Only the first $webServerPath$ is replaced, and it is matched in any case. Trailing
            // separators are cut from the site's folder so that "$webServerPath$\ImageVault" does
            // not get two separators in a row.
            if ( path.IndexOf( WebServerPathToken, StringComparison.OrdinalIgnoreCase ) > -1 )
            {
                string root = IConfig.BaseDirectory().TrimEnd( '\\', '/' );
                int index = path.IndexOf( WebServerPathToken, StringComparison.OrdinalIgnoreCase );
                path = path.Substring( 0, index ) + root + path.Substring( index + WebServerPathToken.Length );
            }
            if ( Path.DirectorySeparatorChar != '\\' )
            {
                path = path.Replace( '\\', Path.DirectorySeparatorChar );
            }
            // GetFullPath resolves "..", and a relative path against the current folder. The
            // trailing separator is then cut. Example: a site folder of "C:\Sites\Web\" and
            // "$webServerPath$\Import\" give "C:\Sites\Web\Import".
            return Path.GetFullPath( path ).TrimEnd( Path.DirectorySeparatorChar );
        }

        /// <summary>
        /// The folder, created when missing
        /// </summary>
        private static DirectoryInfo GetFolder( string path )
        {
            DirectoryInfo folder = new DirectoryInfo( path );
            if ( !folder.Exists )
            {
                Log.Info( "Creating folder " + folder.FullName );
                // DirectoryInfo keeps the state it read at construction. Refresh makes Exists and
                // the other properties show the folder just created.
                folder.Create();
                folder.Refresh();
            }
            return folder;
        }

        private string ImageFolderPath
        {
            get
            {
                ImageVaultConfigurationSection section = ConfigSection;
                // An unset ImagePathOriginal throws instead of resolving. An empty path would
                // otherwise put every image folder below the current folder.
                if ( section == null || string.IsNullOrEmpty( section.ImagePathOriginal ) )
                {
                    throw new ConfigurationErrorsException( "ImagePathOriginal is not set in the configuration section " + ConfigSectionName );
                }
                return ExpandPath( section.ImagePathOriginal );
            }
        }

        /// <summary>
        /// The folder of the original files (ImagePathOriginal)
        /// </summary>
        public DirectoryInfo ImageFolder
        {
            get { return GetFolder( ImageFolderPath ); }
        }

        /// <summary>
        /// The folder of the converted files, one sub folder per conversion format
        /// </summary>
        public DirectoryInfo ConversionFormatImageFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "ConversionFormats" ) ); }
        }

        /// <summary>
        /// The folder of the edited files
        /// </summary>
        public DirectoryInfo EditedImageFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "Edited" ) ); }
        }

        /// <summary>
        /// The folder of the converted edited files, one sub folder per conversion format
        /// </summary>
        public DirectoryInfo EditedConversionFormatImageFolder
        {
            get { return GetFolder( Path.Combine( Path.Combine( ImageFolderPath, "Edited" ), "ConversionFormats" ) ); }
        }

        /// <summary>
        /// The folder of the converted files of the extensions, one sub folder per conversion format
        /// </summary>
        public DirectoryInfo ExtensionConversionFormatImageFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "Extensions" ) ); }
        }

        /// <summary>
        /// The folder of the external files
        /// </summary>
        public DirectoryInfo ExternalImageFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "External" ) ); }
        }

        /// <summary>
        /// The folder of the temporary files, one sub folder per user
        /// </summary>
        public DirectoryInfo TempImageFolder
        {
            get { return GetFolder( Path.Combine( ImageFolderPath, "Temp" ) ); }
        }

        /// <summary>
        /// The folder of the orders (ShoppingOrderPath), one sub folder per order
        /// </summary>
        public DirectoryInfo ShoppingOrderFolder
        {
            get
            {
                ImageVaultConfigurationSection section = ConfigSection;
                if ( section == null || string.IsNullOrEmpty( section.ShoppingOrderPath ) )
                {
                    throw new ConfigurationErrorsException( "ShoppingOrderPath is not set in the configuration section " + ConfigSectionName );
                }
                // Like the image folder, the order folder is created when it is missing.
                return GetFolder( ExpandPath( section.ShoppingOrderPath ) );
            }
        }

        /// <summary>
        /// The full path of the folder of the orders
        /// </summary>
        public string ShoppingOrderPath
        {
            get { return ShoppingOrderFolder.FullName; }
        }

        /// <summary>
        /// The virtual path of the temp folder (below the site's folder, as the web server path of the image folders puts it)
        /// </summary>
        public string VirtualTemp
        {
            get
            {
                // The temp folder must lie below the site's folder. The cut skips the root and the
                // separator after it, so a shorter full name makes Substring throw.
                string root = IConfig.BaseDirectory().TrimEnd( '\\', '/' );
                // Example: with root "C:\Sites\Web", temp "C:\Sites\Web\ImageVault\Temp" and "/"
                // as base path, the result is "/ImageVault/Temp".
                return ApplicationBasePath + TempImageFolder.FullName.Substring( root.Length + 1 ).Replace( '\\', '/' );
            }
        }

        /// <summary>
        /// The address of the image web service (WebServiceURL)
        /// </summary>
        public string WS
        {
            // Trailing slashes are cut so callers can append "/" and a method name.
            get { return GetStringSetting( "WebServiceURL" ).TrimEnd( '/' ); }
        }

        /// <summary>
        /// Minutes after a user's last request before the user's temp folder may be cleaned up (TempTimeout, a session's 20 by default)
        /// </summary>
        public int TempTimeout
        {
            get { return ConfigReader.GetInt( "TempTimeout", 20 ); }
        }

        /// <summary>
        /// The image masks of the scopes (the ImageMaskSettings setting); empty when none is set
        /// </summary>
        public ImageMaskSettingsList ImageMaskSettings
        {
            // This setting is read from appSettings, not from the ImageVault section or the
            // database. A null parse result becomes an empty list.
            get { return Data.ImageMaskSettings.ParseSettings( ConfigurationManager.AppSettings["ImageMaskSettings"] ) ?? new ImageMaskSettingsList(); }
        }

        /// <summary>
        /// True when errors are also written to the event log (LogErrorInEventLog)
        /// </summary>
        private bool LogErrorInEventLog
        {
            get { return GetBoolSetting( "LogErrorInEventLog", false ); }
        }

        /// <summary>
        /// True when the debug log files are written (EnableFileLogg)
        /// </summary>
        private bool EnableFileLogg
        {
            get { return GetBoolSetting( "EnableFileLogg", false ); }
        }

        #endregion

        #region Connection

        private static readonly object GetUploadFileLock = new object();

        /// <summary>
        /// A new, closed connection to the CMS's database
        /// </summary>
        private SqlConnection EpiServerConnection
        {
            // Each call makes a new connection. The caller opens it and must dispose it.
            get { return new SqlConnection( EPiDataStore.EPsConnection ); }
        }

        /// <summary>
        /// The connection string of the ImageVault database: ImageVaultConnStr of the configuration section,
        /// the name of a connection string in connectionStrings or a connection string itself
        /// </summary>
        public static string ImageVaultConnStr
        {
            get
            {
                ImageVaultConfigurationSection section = ConfigSection;
                string value = section == null ? null : section.ImageVaultConnStr;
                if ( string.IsNullOrEmpty( value ) )
                {
                    throw new ConfigurationErrorsException( "ImageVaultConnStr is not set in the configuration section " + ConfigSectionName );
                }
                // The value is first taken as the name of an entry in connectionStrings. If no
                // entry has that name, the value itself is the connection string.
                ConnectionStringSettings named = ConfigurationManager.ConnectionStrings[value];
                // A named entry wins over taking the value literally.
                return named != null ? named.ConnectionString : value;
            }
        }

        /// <summary>
        /// The connection string of the ImageVault database
        /// </summary>
        public string ConnectionString
        {
            get { return ImageVaultConnStr; }
        }

        /// <summary>
        /// A new, closed connection to the ImageVault database
        /// </summary>
        [Obsolete( "Use ConnectionString instead and create an own SqlConnection in a using clause." )]
        public SqlConnection ImageVaultConnection
        {
            // Each call makes a new connection that the caller owns and must dispose.
            get { return new SqlConnection( ConnectionString ); }
        }

        /// <summary>
        /// Runs the action with an open connection to the ImageVault database
        /// </summary>
        public void PrepareConnection( Action<SqlConnection> action )
        {
            using ( SqlConnection connection = new SqlConnection( ConnectionString ) )
            {
                // The using disposes, and so closes, the connection when the action returns or
                // throws. The action must not keep the connection for later.
                connection.Open();
                action( connection );
            }
        }

        /// <summary>
        /// Runs the action with the result of the query, read as it comes
        /// </summary>
        public void PrepareSqlUtil( string sql, Action<SqlUtil> action )
        {
            PrepareSqlUtil( sql, false, action );
        }

        /// <summary>
        /// Runs the action with the result of the query; cached reads it all before the action starts
        /// </summary>
        public void PrepareSqlUtil( string sql, bool cached, Action<SqlUtil> action )
        {
            PrepareConnection( delegate( SqlConnection connection )
            {
                // The SqlUtil is disposed before its connection. Without cached, all reading must
                // be done inside the action.
                using ( SqlUtil sqlUtil = new SqlUtil( sql, connection, cached ) )
                {
                    action( sqlUtil );
                }
            } );
        }

        /// <summary>
        /// Runs the action with a command for the stored procedure, on an open connection
        /// </summary>
        public void PrepareProcedure( string procedureName, Action<SqlCommand> action )
        {
            PrepareConnection( delegate( SqlConnection connection )
            {
                using ( SqlCommand cmd = new SqlCommand( procedureName, connection ) )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    action( cmd );
                }
            } );
        }

        /// <summary>
        /// Runs the statement and returns the number of rows it touched
        /// </summary>
        public int ExecuteSql( string sql )
        {
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "sql = " + sql );
            }
            int rows = 0;
            // rows is set inside the delegate, which runs before PrepareConnection returns.
            PrepareConnection( delegate( SqlConnection connection )
            {
                using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                {
                    // ExecuteNonQuery gives -1 for statements that change no rows by count, such
                    // as DDL, or when NOCOUNT is on.
                    rows = cmd.ExecuteNonQuery();
                }
            } );
            return rows;
        }

        #endregion

        #region CMS

        /// <summary>
        /// The settings and translations of the CMS
        /// </summary>
        public IConfig IConfig
        {
            get
            {
                // Created on first use and then kept for the life of the DataFactory.
                if ( _iConfig == null )
                {
                    _iConfig = CreateCmsImplementation<IConfig>( "ConfigImpl" );
                }
                return _iConfig;
            }
        }

        /// <summary>
        /// The pages of the CMS
        /// </summary>
        public IPage IPage
        {
            get
            {
                if ( _iPage == null )
                {
                    _iPage = CreateCmsImplementation<IPage>( "PageImpl" );
                }
                return _iPage;
            }
        }

        /// <summary>
        /// Creates the class of the CMS implementation (CmsImplementation of the section, else ImageVault.EPiServer4) that implements T
        /// </summary>
        private static T CreateCmsImplementation<T>( string className ) where T : class
        {
            // A section without CmsImplementation is not covered here. Only a missing section
            // falls back to the ImageVault.EPiServer4 namespace.
            string typeName = ( ConfigSection == null ? CmsImplementationNamespace : ConfigSection.CmsImplementation ) + "." + className;
            // This assembly is searched first. After that, only assemblies already loaded into the
            // AppDomain are searched; one that is not loaded yet is not found.
            Type type = typeof( DataFactory ).Assembly.GetType( typeName );
            if ( type == null )
            {
                foreach ( System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
                {
                    type = assembly.GetType( typeName );
                    if ( type != null )
                    {
                        break;
                    }
                }
            }
            // The found type must implement T. Activator.CreateInstance also needs a public
            // constructor without parameters.
            if ( type == null || !typeof( T ).IsAssignableFrom( type ) )
            {
                throw new TypeLoadException( "No " + typeof( T ).Name + " implementation " + typeName + " was found" );
            }
            return (T)Activator.CreateInstance( type );
        }

        #endregion
    }
}
