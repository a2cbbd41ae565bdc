/*
 * Gathers the data layer's shared enums and interfaces: flag sets for application modes and album
 * rights, numbered enums for storage kinds, sorting, searching, cache updates and metadata, and
 * the IDataFactory contract. Composite presets in the flag enums are literal numbers rather than
 * unions of member names, so if a bit moves they go stale until edited by hand. Several enums give
 * two names to one value or put an Invalid or Unknown member far above the normal range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Globalization;
using Se.AlteTec.Data;
using Se.AlteTec.Xml.Serialization;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Interfaces;

namespace ImageStoreNET.Classes.Data {
    /// <summary>
    /// MatchCompleteString is a second name for MatchExactFrase (2), so a switch cannot list both
    /// as cases. Invalid, at 0xff, lies outside 1 to 2.
    /// </summary>
    public enum AddedBySearchOptions {
        MatchEachWord = 1,
        MatchExactFrase = 2,
        MatchCompleteString = MatchExactFrase,
        Invalid = 0xff
    }

    [Flags]
    public enum ApplicationModes {
        None = 0,
        Add = 1,
        Edit = 2,
        Select = 4,
        Show = 8,
        Download = 0x10,
        ArchivedImages = 0x20,
        Shopping = 0x40,
        UploadedImages = 0x80,
        ApplicationMode = 0x100,
        EditMode = 0x200,
        Move = 0x400,
        Save = 0x800,
        NoneImageMapMode = 0x1000,
        NoLinks = 0x2000,
        AddNoneImages = 0x4000,
        InsertImagesOnly = 0x8000,
        /// <summary>
        /// AddMode and ViewUploaded reuse the values of Add and UploadedImages, so ToString on
        /// those values may print either name.
        /// </summary>
        AddMode = Add,
        ViewUploaded = UploadedImages,
        EditImage = 0x10000,
        Upload = 0x20000,
        UploadAlbum = 0x40000,
        ImagesFromOrders = 0x80000,
        ShowImageForOrder = 0x100000,
        RemoveImage = 0x200000,
        AddToLog = 0x400000,
        ImageBrowser = 0x800000,
        GeneralImageChooser = 0x1000000,
        Widget = 0x2000000,
        /// <summary>
        /// 0x40b = Move 0x400 | Show 8 | Edit 2 | Add 1.
        /// </summary>
        DefaultEdit = 0x40b,
        /// <summary>
        /// Written in decimal: 40 = 0x28 = ArchivedImages 0x20 | Show 8.
        /// </summary>
        DefaultArchive = 40,
        /// <summary>
        /// 0x503 = Move 0x400 | ApplicationMode 0x100 | Edit 2 | Add 1.
        /// </summary>
        DefaultApplication = 0x503,
        /// <summary>
        /// 0x105 = ApplicationMode 0x100 | Show 8 | Add 1.
        /// </summary>
        DefaultImageList = 0x105,
        /// <summary>
        /// 0x703 is DefaultApplication plus EditMode 0x200.
        /// </summary>
        DefaultOriginalEditMode = 0x703,
        /// <summary>
        /// 0x41a = Move 0x400 | Download 0x10 | Show 8 | Edit 2, with no Add bit.
        /// </summary>
        DefaultAdministrationMode = 0x41a
    }

    /// <summary>
    /// The Disable bits fill 0x1 to 0x100, the lowercase allowance bits and paste take 0x200 to
    /// 0x4000, and the plug-in bits take 0x8000 to 0x40000.
    /// </summary>
    [Flags]
    public enum ApplicationModes2 {
        None = 0,
        DisableInsert = 1,
        DisableConversionFormats = 2,
        DisableEditor = 4,
        DisableMultipleInserts = 8,
        DisableLinkInsert = 0x10,
        DisableNonImages = 0x20,
        /// <summary>
        /// Each Obsolete spelling shares its bit with the newer name, so old callers still compile,
        /// with a warning, and set the same bit.
        /// </summary>
        [Obsolete("Use DisableNonImages instead")]
        DisableNoneImages = 0x20,
        DisableNonWebsafeConversionFormats = 0x40,
        [Obsolete("Use DisableNonWebsafeConversionFormats instead")]
        DisableNoneWebsafeConversionFormats = 0x40,
        DisableInsertImageSizeCheck = 0x80,
        DisableImageMaps = 0x100,
        uploadAllowed = 0x200,
        uploadInCurrentAlbumAllowed = 0x400,
        addAlbumAllowed = 0x800,
        addCategoryAllowed = 0x1000,
        caddyActionsAllowed = 0x2000,
        paste = 0x4000,
        // The link editor's ImageVault plug-ins (004): the dialog opens on the image's edit window, hands the chosen
        // image (or, edit only, the edited image) straight back, or hands back a link to the file for the target
        OpenEditImageWindow = 0x8000,
        ImageDirect = 0x10000,
        ImageDirectEditOnly = 0x20000,
        ImageEngine = 0x40000
    }

    /// <summary>
    /// Not a flag set: Both is its own value 2, not NotArchived | Archived. Invalid is
    /// int.MaxValue.
    /// </summary>
    public enum ArchiveSearchOptions {
        NotArchived = 0,
        Archived = 1,
        Both = 2,
        Invalid = 0x7fffffff
    }

    /// <summary>
    /// IConfig.NotifyListeners takes one of these with an id. Invalid is 0, so an unset field reads
    /// as Invalid.
    /// </summary>
    public enum CachUpdateTypes {
        Invalid = 0,
        Security = 1,
        File = 2,
        Upload = 3,
        Category = 4,
        Metadata = 5,
        Album = 6,
        Settings = 7,
        ConvertedDataObject = 8
    }

    /// <summary>
    /// Unknown is 0x270f (9999) rather than 0, so default(ConversionFormatTypes) is Gif.
    /// </summary>
    public enum ConversionFormatTypes {
        Unknown = 0x270f,
        Gif = 0,
        Jpeg = 1,
        Tiff = 2,
        Eps = 3,
        Png = 4,
        WebSafe = 5,
        Original = 6
    }

    /// <summary>
    /// All is 0x3f, the sum 1+2+4+8+16+32 of Use through Administer. Folder and IncludeGroup lie
    /// outside All, so six rights plus Folder is not equal to All and needs a bitwise test. Denied
    /// is another name for None.
    /// </summary>
    [Flags]
    public enum EffectiveAlbumRights : byte {
        None = 0,
        Use = 1,
        Move = 2,
        Change = 4,
        Delete = 8,
        View = 0x10,
        Administer = 0x20,
        All = 0x3f,
        Denied = None,
        Folder = 0x40,
        IncludeGroup = 0x80
    }

    public enum FileListSortTypes {
        Default = 0,
        DefaultMetadata = 1,
        Width = 2,
        Height = 3,
        Format = 4,
        DateAdded = 5,
        AddedBy = 6,
        Album = 7
    }

    /// <summary>
    /// None is -1, so default(GroupByTypes) is Album.
    /// </summary>
    public enum GroupByTypes {
        None = -1,
        Album = 0,
        User = 1
    }

    /// <summary>
    /// Adds a typed indexer over the non-generic ICollection; IMetaDataList follows the same shape.
    /// </summary>
    public interface ICategoryList : ICollection, IEnumerable {
        Category this[int index] { get; }
    }

    /// <summary>
    /// Contract for the data store: a folder per image storage kind, thumbnail and conversion
    /// formats, data object and converted object lookups, and connection settings.
    /// </summary>
    public interface IDataFactory {
        bool UseOriginalFilenameAsContentDisposition { get; }
        bool AddIdToContentDisposition { get; }
        ConversionFormatList AllConversionFormats { get; }
        ConversionFormat IconThumbnailFormat { get; }
        ConversionFormat SmallThumbnailFormat { get; }
        ConversionFormat BigThumbnailFormat { get; }
        int LinkIconWidth { get; }
        int LinkIconHeight { get; }
        string ApplicationBasePath { get; }
        ImageStoreNET.CMS.EPiServerInterfaces.ISecurity ISecurity { get; }
        DirectoryInfo TempImageFolder { get; }
        DirectoryInfo ConversionFormatImageFolder { get; }
        DirectoryInfo ImageFolder { get; }
        DirectoryInfo EditedImageFolder { get; }
        bool DisableCache { get; }
        int ImagesExpiresInMinutes { get; }
        ImageStoreNET.CMS.Data.User SystemUser { get; }
        [Obsolete("Use ConnectionString instead and create an own SqlConnection in a using clause.")]
        SqlConnection ImageVaultConnection { get; }
        string ConnectionString { get; }
        DirectoryInfo EditedConversionFormatImageFolder { get; }
        DirectoryInfo ExtensionConversionFormatImageFolder { get; }
        Album RootAlbum { get; }
        bool GetDataObject(int dataObjectId, out DataObject dataObject);
        bool SetConversionFormat(ConversionFormat conversionFormat);
        void AddEmptyConvertedImage(int dataObjectId, int conversionFormatId);
        FileInfo GetFile(string filename, ImageStorageTypes storageType, ImageStoreNET.CMS.Data.User currentUser, int id);
        FileInfo GetFile(string filename, ImageStorageTypes storageType, ImageStoreNET.CMS.Data.User currentUser);
        ConvertedDataObject GetConvertedDataObject(int dataObjectId, int conversionFormatId);
        string GetFolderPath(ImageStorageTypes type, ImageStoreNET.CMS.Data.User user, int id);
        DataObjectList GetImages(int albumId, ArchiveSearchOptions archivedOption, int categoryId, bool populateCategories, bool populateMetadata, ImageStoreNET.CMS.Data.User searchingUser, bool recursive);
        void RefreshFormatInformationAndStoreToDatabase(DataObject d);
    }

    public interface IMetaDataList : ICollection, IEnumerable {
        MetaData this[int index] { get; }
    }

    public enum ImageMaskModes {
        Transparent = 0,
        Alpha = 1
    }

    public enum ImageMaskOperations {
        None = 0,
        Corners = 1,
        Default = 2
    }

    /// <summary>
    /// Undefined is -1, so default(ImageStorageTypes) is Original. GetFile and GetFolderPath take
    /// one of these.
    /// </summary>
    public enum ImageStorageTypes {
        Undefined = -1,
        Original = 0,
        Edited = 1,
        Converted = 2,
        External = 3,
        Temporary = 4,
        ShoppingOrder = 5,
        Extensions = 6
    }

    /// <summary>
    /// Numbering starts at 1, so an unset value of 0 matches no member; MetaDataTypes and
    /// SidSortOptions do the same.
    /// </summary>
    public enum ImageVaultSystemSettingTypes {
        String = 1,
        Boolean = 2,
        Integer = 3,
        Decimal = 4,
        UInteger = 5,
        Email = 6
    }

    /// <summary>
    /// Invalid is 5, directly after Personal, so a new mode needs a number other than 5.
    /// </summary>
    public enum MenuModeTypes {
        Normal = 0,
        Archive = 1,
        Shopping = 2,
        Upload = 3,
        Personal = 4,
        Invalid = 5
    }

    /// <summary>
    /// Undefined is 0x3e7 (999), while default(MetaDataTypeValueTypes) is Text.
    /// </summary>
    public enum MetaDataTypeValueTypes {
        Text = 0,
        Date = 1,
        LongText = 2,
        Undefined = 0x3e7
    }

    public enum MetaDataTypes {
        Text = 1,
        Date = 2,
        CreatedDate = 3,
        ArchivedBefore = 4,
        ArchivedAfter = 5
    }

    /// <summary>
    /// Default is 2, so default(MustBeEnteredRules) is ForceDisabled, not Default.
    /// </summary>
    public enum MustBeEnteredRules {
        ForceDisabled = 0,
        ForceEnabled = 1,
        Default = 2
    }

    /// <summary>
    /// These are powers of two without a Flags attribute, so combined values test bitwise but print
    /// as numbers. AltText jumps to 0x40, leaving 0x10 and 0x20 unused.
    /// </summary>
    public enum ReturnValues {
        None = 0,
        Url = 1,
        Id = 2,
        Title = 4,
        Album = 8,
        AltText = 0x40
    }

    public enum RightsType {
        None = 0,
        UploadAlbumRight = 1,
        UploadAlbumAdmin = 2,
        ArchiveAlbumRead = 3,
        ArchiveAlbumChange = 4,
        ShoppingAlbumRight = 5,
        ShoppingAlbumAdmin = 6
    }

    /// <summary>
    /// None sits at 9, between Like and StartsWith, so default(SearchConditions) is And.
    /// </summary>
    public enum SearchConditions {
        And = 0,
        Or = 1,
        Greater = 2,
        Lesser = 3,
        Equal = 4,
        GreaterOrEqual = 5,
        LesserOrEqual = 6,
        NotEqual = 7,
        Like = 8,
        None = 9,
        StartsWith = 10,
        EndsWith = 11
    }

    public enum SidSortOptions {
        Name = 1,
        FirstName = 2,
        LastName = 3,
        Email = 4,
        Company = 5
    }

    /// <summary>
    /// Built like bits without Flags: Used 3 = OriginalUsed 1 | NotOriginalUsed 2, and Original 5 =
    /// OriginalUsed 1 | OriginalNotUsed 4.
    /// </summary>
    public enum UsedImageType {
        OriginalUsed = 1,
        NotOriginalUsed = 2,
        OriginalNotUsed = 4,
        Used = 3,
        Original = 5
    }

    /// <summary>
    /// Icons is 4, skipping 3.
    /// </summary>
    public enum ViewModes {
        Thumbnails = 0,
        Description = 1,
        Details = 2,
        Icons = 4,
        Invalid = 0xff
    }
}
