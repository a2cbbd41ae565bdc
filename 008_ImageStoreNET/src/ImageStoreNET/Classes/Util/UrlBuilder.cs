/*
 * Collects image URL settings (id, size, DPI, conversion format, effects, storage, filename and
 * scope flags), mostly as string entries in a HashtableString, and turns them into a URL through
 * the abstract CreateUrl of a legacy or improved subclass. Every setter that changes a value marks
 * the cached URL dirty through HandleParameterChanged, and size or effect changes also clear
 * ConversionFormatId. The Url property rebuilds the string only when dirty, and ToString exposes
 * it. Static helpers pick a subclass from configuration or from an existing URL, and
 * ToImprovedUrlBuilder copies settings into an improved builder and applies scope-driven sizes.
 */
using System;
using System.Linq;

using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Util
{
	/// <summary>
	/// URL Builder for ImageStore.
	/// 
	/// Two methods for getting an ImageStore url, either using the legacy method, or using the improved method.
	/// </summary>
	public abstract class UrlBuilder
	{
		/// <summary>
		/// Query parameter names used as keys in Parameters; conversion format and download each
		/// have a legacy long form and a short form.
		/// </summary>
		public const string ParameterId = "id";
		public const string ParameterLegacyConversionFormatId = "conversionFormat";
		public const string ParameterConversionFormatId = "cf";
		public const string ParameterWidth = "width";
		public const string ParameterHeight = "height";
		public const string ParameterDpi = "dpi";
		public const string ParameterPreserveAspectRatio = "preserveAspectRatio";
		public const string ParameterAspectRatio = "aspectRatio";
		public const string ParameterUnsharpMask = "unsharpMask";
		public const string ParameterWebSafe = "webSafe";
        public const string ParameterLegacyDownload = "download";
        public const string ParameterDownload = "d";
		public const string ParameterConversionFormatType = "conversionFormatType";
		public const string ParameterOrderId = "orderId";
		public const string ParameterIconThumb = "iconThumb";
		public const string ParameterSmallThumb = "smallThumb";
		public const string ParameterBigThumb = "bigThumb";
		public const string ParameterImageScope = "scope";
		public const string ParameterHistoryId = "historyId";
		public const string ParameterFilename = "filename";
		public const string ParameterStorageType = "storage";

        public const string ParameterICCProfile = "iccprofile";

		public const string ParameterLinkIconImage = "linkIconImage";

		public const string ParameterCompressionQuality = "compressionQuality";

		/// <summary>
		/// Scope, storage type and filename live in fields rather than Parameters, so they never
		/// appear among the string parameters.
		/// </summary>
		protected ImageScopes _scope = ImageScopes.None;
		protected HashtableString Parameters = new HashtableString();
		private ImageStorageTypes _storageType = ImageStorageTypes.Undefined;
		private string _filename = null;
		private static IDataFactory _dataFactory = null;
		/// <summary>
		/// Starts true so the first read of Url builds it.
		/// </summary>
		private bool _urlIsModified = true;
		private string _url;

		#region Public properties
		public ImageScopes Scope
		{
			get
			{
				return _scope;
			}
		}

		public int Id
		{
			get
			{
				return Parameters[ParameterId].ToInt();
			}
			set
			{
				// Setters act only when the value differs, so reassigning the same value neither
				// dirties the URL nor clears ConversionFormatId.
				if ( Id != value )
				{
					Parameters[ParameterId] = value.ToString();

					HandleParameterChanged(false);
				}
			}
		}

		public int Width
		{
			get
			{
				return Parameters[ParameterWidth].ToInt();
			}
			set
			{
				if ( Width != value )
				{
					Parameters[ParameterWidth] = value.ToString();

					HandleParameterChanged(true);
				}
			}
		}
		
		public int Height
		{
			get
			{
				return Parameters[ParameterHeight].ToInt();
			}
			set
			{
				if ( Height != value )
				{
					Parameters[ParameterHeight] = value.ToString();

					HandleParameterChanged(true);
				}
			}
		}

		public int Dpi
		{
			get
			{
				return Parameters[ParameterDpi].ToInt();
			}
			set
			{
				if ( Dpi != value )
				{
					Parameters[ParameterDpi] = value.ToString();

					HandleParameterChanged(true);
				}
			}
		}

		public int HistoryId
		{
			get
			{
				return Parameters[ParameterHistoryId].ToInt();
			}
			set
			{
				if ( HistoryId != value )
				{
					Parameters[ParameterHistoryId] = value.ToString();

					HandleParameterChanged(false);
				}
			}
		}

		public int ConversionFormatId
		{
			get
			{
				// Stored under the legacy "conversionFormat" key, not under "cf".
				return Parameters[ParameterLegacyConversionFormatId].ToInt();
			}
			set
			{
				if ( ConversionFormatId != value )
				{
					Parameters[ParameterLegacyConversionFormatId] = value.ToString();

					HandleParameterChanged(false);
				}
			}
		}

		public int OrderId
		{
			get
			{
				return Parameters[ParameterOrderId].ToInt();
			}
			set
			{
				if ( OrderId != value )
				{
					Parameters[ParameterOrderId] = value.ToString();

					HandleParameterChanged(false);
				}
			}
		}

		public bool PreserveAspectRatio
		{
			get
			{
				if ( AspectRatio != 0 )
					return false;	// Preserve Aspect Ratio only works for width and height, not aspect ratio, so return false if AspectRatio has a value

				// A missing entry reads as "1", so aspect ratio is preserved unless it was
				// explicitly set to "0".
				return Parameters[ParameterPreserveAspectRatio, "1"] != "0";
			}
			set
			{
				if ( PreserveAspectRatio != value )
				{
					Parameters[ParameterPreserveAspectRatio] = value ? "1" : "0";

					HandleParameterChanged(true);
				}
			}
		}
		
		public decimal AspectRatio
		{
			get
			{
				return ImageUtil.ParseDecimal(Parameters[ParameterAspectRatio], 0);
			}
			set
			{
				if ( AspectRatio != value )
				{
					Parameters[ParameterAspectRatio] = ImageUtil.DecimalToString(value);

					HandleParameterChanged(true);
				}
			}
		}
		
		public bool UnsharpMask
		{
			get
			{
				// Off by default: an absent key reads as "0".
				return Parameters[ParameterUnsharpMask, "0"] != "0";
			}
			set
			{
				if ( UnsharpMask != value )
				{
					Parameters[ParameterUnsharpMask] = value ? "1" : "0";

					HandleParameterChanged(true);
				}
			}
		}
		
		public ConversionFormatTypes ConversionFormatType
		{
			get
			{
				// Lazily derives the type from the format id via DataFactory and stores it in
				// Parameters without marking the URL dirty.
				if ( Parameters[ParameterConversionFormatType] == null && ConversionFormatId > 0 )
				{
					Parameters[ParameterConversionFormatType] = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(ConversionFormatId).ConversionFormatType.ToString();
				}

				return ConversionFormatTypeFactory.GetConversionFormatType(Parameters[ParameterConversionFormatType], ConversionFormatTypes.Original);
			}
			set
			{
				if ( ConversionFormatType != value )
				{
					Parameters[ParameterConversionFormatType] = value.ToString();

					HandleParameterChanged(false);
				}
			}
		}

        public string ICCProfile
        {
            // Explicit null default, so an unset profile reads as null.
            get { return Parameters[ParameterICCProfile, null]; }
            set
            {
                if (ICCProfile != value)
                {
                    Parameters[ParameterICCProfile] = value;

                    HandleParameterChanged(true);
                }
            }
        }

		public int CompressionQuality
		{
			get
			{
				return Parameters[ParameterCompressionQuality].ToInt();
			}
			set
			{
				if ( CompressionQuality != value )
				{
					Parameters[ParameterCompressionQuality] = value.ToString();

					HandleParameterChanged(true);
				}
			}
		}

		public ImageStorageTypes StorageType
		{
			get
			{
				return _storageType;
			}
			set
			{
				if ( _storageType != value )
				{
					_storageType = value;

					HandleParameterChanged(false);
				}
			}
		}

		public string Filename
		{
			get
			{
				return _filename;
			}
			set
			{
				if ( _filename != value )
				{
					_filename = value;

					HandleParameterChanged(false);
				}
			}
		}

		public bool Download
		{
			get
			{
				// Download is a scope flag, not a parameter; the setter sets or clears only the
				// Download bit in _scope.
				return HasScope(ImageScopes.Download);
			}
			set
			{
				if ( Download != value )
				{
					if ( value )
						_scope |= ImageScopes.Download;
					else
						_scope &= ~ImageScopes.Download;

					HandleParameterChanged(false);
				}
			}
		}
		#endregion

		#region Helper/Setup methods
		internal static IDataFactory DataFactory
		{
			get
			{
				// With no factory assigned, the singleton is returned on each read without being
				// stored in the field, so assigning null restores the default.
				if ( _dataFactory == null )
					return ImageStoreNET.Classes.Data.DataFactory.Instance;

				return _dataFactory;
			}
			set
			{
				_dataFactory = value;
			}
		}

		private string Url
		{
			get
			{
				// Caches the result of CreateUrl until a setter, AddImageScope or
				// AddCustomParameter flags a change.
				if ( UrlIsModified )
				{
					_url = CreateUrl();
					_urlIsModified = false;
				}

				return _url;
			}
		}

        protected bool UrlIsModified
        {
            get { return _urlIsModified; }
            set { _urlIsModified = value; }
        }
		#endregion

		#region Factory methods
		public static UrlBuilder Create()
		{
			// The subclass is chosen by the singleton's UseLegacyUrls setting.
			if ( ImageStoreNET.Classes.Data.DataFactory.Instance.UseLegacyUrls )
				return new LegacyUrlBuilder();
			else
				return new ImprovedUrlBuilder();
		}

		public void AddImageScope(ImageScopes scope)
		{
			// Scopes accumulate with OR and are never removed here; unlike the Download setter,
			// this also resets ConversionFormatId.
			_scope |= scope;

			HandleParameterChanged(true);
		}

		public bool HasScope(ImageScopes scope)
		{
			// True only when every bit of the argument is set in Scope, so a combined flag needs
			// all of its parts.
			return (Scope & scope) == scope;
		}

		public void AddCustomParameter(string key, string value)
		{
			// Overwrites any existing value under the same key, including the built-in parameter
			// names.
			Parameters[key] = value;

			HandleParameterChanged(false);
		}

		public override string ToString()
		{
			return Url;
		}

        public void EnsureUrlIsCreated()
        {
            // Reading Url runs CreateUrl if the URL is dirty; a null or empty result is treated as
            // failure.
            string url = Url;

            if (string.IsNullOrEmpty(url))
            {
                throw new ApplicationException("Cannot create url for the UrlBuilder");
            }
        }
		#endregion

		#region Search Methods
		public static UrlBuilder[] ParseDataForImageReferences(string data)
		{
			// A throwaway builder of the configured kind supplies the subclass's scanning logic.
			return Create().FindImagesInData(data);
		}

		protected abstract UrlBuilder[] FindImagesInData(string data);

		public static UrlBuilder ParseUrl(string url)
		{
			// The legacy form is checked first, so a URL accepted by both is parsed as legacy;
			// null means neither matched.
			if ( LegacyUrlBuilder.IsValidUrl(url) )
				return new LegacyUrlBuilder(url);
			else if ( ImprovedUrlBuilder.IsValidUrl(url) )
				return new ImprovedUrlBuilder(url);

			return null;
		}
		#endregion

		#region Static helper methods
		public static ImageScopes ParseImageScopes(string scope)
		{
			if ( scope == null )
				return ImageScopes.None;

			// A non-negative number is cast straight to the flags value.
			int intScope = scope.ToInt(-1);
			if ( intScope > -1 )
				return (ImageScopes)intScope;

			if ( scope.IndexOf(",") != -1 )
			{
				string[] items = scope.Split(',');

				// Comma lists parse each item recursively and OR the results onto Default, e.g.
				// "thumbnail,download" gives Default | Thumbnail | Download.
				return items.Aggregate(ImageScopes.Default, delegate(ImageScopes current, string ss)
				{
					return current | ParseImageScopes(ss);
				});
			}

			// Names are matched trimmed and case-insensitively; an unknown name gives Default.
			switch ( scope.Trim().ToLower() )
			{
				case "freetext":
					return ImageScopes.FreeText;
				case "imageproperty":
					return ImageScopes.ImageProperty;
				case "imagelist":
					return ImageScopes.ImageList;
				case "thumbnail":
					return ImageScopes.Thumbnail;
				case "download":
					return ImageScopes.Download;
				case "big":
					return ImageScopes.Big;
				case "bigthumbnail":
					return ImageScopes.BigThumbnail;
				case "freetextrestricted":
					return ImageScopes.FreeTextRestricted;
				case "icon":
					return ImageScopes.Icon;
				case "iconthumbnail":
					return ImageScopes.IconThumbnail;
				case "small":
					return ImageScopes.Small;
				case "smallthumbnail":
					return ImageScopes.SmallThumbnail;
				case "systemrestricted":
					return ImageScopes.SystemRestricted;
				case "linkiconimage":
					return ImageScopes.LinkIconImage;
				default:
					return ImageScopes.Default;
			}
		}
		#endregion

		public ImprovedUrlBuilder ToImprovedUrlBuilder()
		{
			// When this already is an ImprovedUrlBuilder, that same instance is returned and the
			// scope overrides below change it. Otherwise the initializer copies properties in the
			// order listed. Because the Dpi, Height, ICCProfile, PreserveAspectRatio, UnsharpMask
			// and Width setters reset ConversionFormatId when they change a value, the copied id
			// survives only if those values match the new builder's defaults. Scope flags other
			// than Download and custom parameters are not copied.
			ImprovedUrlBuilder ub = this as ImprovedUrlBuilder ?? new ImprovedUrlBuilder
			{
				AspectRatio = this.AspectRatio,
				CompressionQuality = this.CompressionQuality,
				ConversionFormatId = this.ConversionFormatId,
				ConversionFormatType = this.ConversionFormatType,
				Download = this.Download,
				Dpi = this.Dpi,
				Filename = this.Filename,
				Height = this.Height,
				HistoryId = this.HistoryId,
				ICCProfile = this.ICCProfile,
				Id = this.Id,
				OrderId = this.OrderId,
				PreserveAspectRatio = this.PreserveAspectRatio,
				StorageType = this.StorageType,
				UnsharpMask = this.UnsharpMask,
				Width = this.Width,
			};

			// The blocks run in order, and later ones overwrite earlier sizes: with both
			// SmallThumbnail and BigThumbnail set, the big thumbnail size wins, and
			// SystemRestricted, applied last, puts the configured maximums on top.
			if ( this.HasScope(ImageScopes.IconThumbnail) )
			{
				ub.Width = ImageStoreNET.Classes.Data.DataFactory.Instance.IconThumbnailFormat.Width;
				ub.Height = ImageStoreNET.Classes.Data.DataFactory.Instance.IconThumbnailFormat.Height;
				ub.ConversionFormatType = ImageStoreNET.Classes.Data.DataFactory.Instance.IconThumbnailFormat.ConversionFormatType;
			}

			if ( this.HasScope(ImageScopes.SmallThumbnail) )
			{
				ub.Width = ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Width;
				ub.Height = ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.Height;
				ub.ConversionFormatType = ImageStoreNET.Classes.Data.DataFactory.Instance.SmallThumbnailFormat.ConversionFormatType;
			}

			if ( this.HasScope(ImageScopes.BigThumbnail) )
			{
				ub.Width = ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailFormat.Width;
				ub.Height = ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailFormat.Height;
				ub.ConversionFormatType = ImageStoreNET.Classes.Data.DataFactory.Instance.BigThumbnailFormat.ConversionFormatType;
			}

			if ( this.HasScope(ImageScopes.LinkIconImage) )
			{
				ub.Width = ImageStoreNET.Classes.Data.DataFactory.Instance.LinkIconWidth;
				ub.Height = ImageStoreNET.Classes.Data.DataFactory.Instance.LinkIconHeight;
			}

			if ( this.HasScope(ImageScopes.Download) )
				ub.Download = true;

			// FreeText forces the WebSafe type over any thumbnail format type set above.
			if ( this.HasScope(ImageScopes.FreeText) )
				ub.ConversionFormatType = ConversionFormatTypes.WebSafe;

			if ( this.HasScope(ImageScopes.SystemRestricted) )
			{
				// A maximum of 0 or less leaves that side at the value set earlier.
				if ( ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageHeight > 0 )
					ub.Height = ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageHeight;

				if ( ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageWidth > 0 )
					ub.Width = ImageStoreNET.Classes.Data.DataFactory.Instance.MaxImageWidth;
			}

			return ub;
		}

		#region Abstract methods
		protected abstract string CreateUrl();
		#endregion

		#region Private methods
		/// <summary>
		/// Marks the cached URL dirty. When asked, it also sets ConversionFormatId to 0 through its
		/// setter, which passes false and so does not recurse.
		/// </summary>
		private void HandleParameterChanged(bool resetConversionFormat)
		{
			UrlIsModified = true;

			if ( resetConversionFormat )
				ConversionFormatId = 0;
		}
		#endregion

	}
}
