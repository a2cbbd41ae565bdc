/*
 * Enumerations that give fixed integer codes to settings, image formats, storage kinds, metadata,
 * search options, application modes and album rights. Several are bit sets: their members are
 * distinct powers of two, and their named combinations are built with bitwise OR.
 */
using System;
using System.Xml.Serialization;


namespace ImageStoreNET.Classes.Data
{

	public enum ImageVaultSystemSettingTypes
	{
		String = 1,
		Boolean = 2,
		Integer = 3,
		Decimal = 4
	}

	/// <summary>
	/// The XmlType namespace decides the XML namespace this enum is serialized under. Unknown is
	/// 9999, well away from the 0 to 6 range of the real formats.
	/// </summary>
	[XmlType(Namespace = "http://www.vendor.example/imagestorews")]
	public enum ConversionFormatTypes
	{
		Unknown = 9999,
		Gif = 0,
		Jpeg = 1,
		Tiff = 2,
		Eps = 3,
		Png = 4,
		WebSafe = 5,
		Original = 6
	}

	public enum ImageStorageTypes
	{
		Original = 0,
		Edited = 1,
		Converted = 2,
		External = 3,
		Temporary = 4,
		ShoppingOrder = 5,
		Extensions = 6
	}

	public enum MetaDataTypes
	{
		Text = 1,
		Date = 2,
		CreatedDate = 3,
		ArchivedBefore = 4,
		ArchivedAfter = 5
	}

	public enum MetaDataTypeValueTypes
	{
		Text = 0,
		Date = 1,
		Undefined = 999
	}

	public enum ImageMaskModes
	{
		Transparent = 0,
		Alpha = 1
	}

	public enum ImageMaskOperations
	{
		None = 0,
		Corners = 1,
		Default = 2
	}

	/// <summary>
	/// Each mode is one bit, so modes combine with | and are tested with &amp;. For example,
	/// DefaultEdit is Add 1 + Edit 2 + Show 8 + Move 1024 = 1035.
	/// </summary>
	public enum ApplicationModes
	{
		None								= 0,
		Add									= 1 << 0,
		Edit								= 1 << 1,
		Select							= 1 << 2,
		Show								= 1 << 3,
		Download						= 1 << 4,
		ArchivedImages			= 1 << 5,
		Shopping						= 1 << 6,
		UploadedImages			= 1 << 7,
		ApplicationMode			= 1 << 8,
		EditMode						= 1 << 9,
		Move								= 1 << 10,
		Save								= 1 << 11,
		NoneImageMapMode		=	1 << 12,

		DefaultEdit					= Add | Edit | Show | Move,
		DefaultArchive			= Show | ArchivedImages,	
		DefaultApplication	= Add | Edit | ApplicationMode | Move,
		DefaultImageList		= Select | ApplicationMode,
		DefaultOriginalEditMode = Add | Edit | ApplicationMode | EditMode | Move,
		DefaultAdministrationMode = Edit | Show | Download | Move
	}

	/// <summary>
	/// Stored in a byte, with the five rights in the low five bits, so All is 1+2+4+8+16 = 31.
	/// </summary>
	public enum EffectiveAlbumRights : byte
	{
		None    = 0,
		Use		= 1,
		Move	= 2,
		Change	= 4,
		Delete	= 8,
		View	= 16,
		All		= Use | Move | Change | Delete | View
	}

	public enum MenuModeTypes
	{
		Normal = 0,
		Archive = 1,
		Shopping = 2,
		Upload = 3,
		Personal = 4,
		Invalid = 5
	}

	public enum RightsType
	{
		None = 0,
		UploadAlbumRight = 1,
		UploadAlbumAdmin = 2,
		ArchiveAlbumRead = 3,
		ArchiveAlbumChange = 4,
		ShoppingAlbumRight = 5,
		ShoppingAlbumAdmin = 6
	}

	public enum GroupByTypes
	{
		Album = 0,
		User = 1
	}

	public enum MustBeEnteredRules
	{
		ForceDisabled = 0,
		ForceEnabled = 1,
		Default = 2
	}

	public enum ArchiveSearchOptions
	{
		NotArchived = 0,
		Archived = 1,
		Both = 2,
		/// <summary>
		/// Invalid is int.MaxValue, outside the 0 to 2 range of the real options.
		/// </summary>
		Invalid = 0x7FFFFFFF
	}

	public enum AddedBySearchOptions
	{
		MatchEachWord = 1,
		MatchExactFrase = 2,
		Invalid = 255
	}

	public enum SearchConditions
	{
		And = 0,
		Or = 1,
		Greater = 2,
		Lesser = 3,
		Equal = 4,
		GreaterOrEqual = 5,
		LesserOrEqual = 6,
		NotEqual = 7,
		Like = 8,
		None = 9
	}

	public enum ReturnValues
	{
		None = 0,
		Url = 1,
		Id = 2,
		Title = 4,
		Album = 8,
		AltText = 64
	}

	/// <summary>
	/// Used (3) equals OriginalUsed | NotOriginalUsed, and Original (5) equals OriginalUsed |
	/// OriginalNotUsed, so these two act as combined masks.
	/// </summary>
	public enum UsedImageType
	{
		OriginalUsed = 1,
		NotOriginalUsed = 2,
		OriginalNotUsed = 4,
		Used = 3,
		Original = 5
	}
}
