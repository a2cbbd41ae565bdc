using System;
using System.Web;
using System.Text.RegularExpressions;
using Se.AlteTec;
using Se.AlteTec.Web;
using ImageStoreNET.Classes.Data;
using System.Collections.Generic;

namespace ImageStoreNET.Classes.Util
{
    /// <summary>
    /// This class is used to create and read URL's in ImageVault
    /// </summary>
    /// <example>
    /// Example usage:
    /// <code>
    /// // Create a url for the image with ID "120"
    /// UrlBuilder url = new UrlBuilder();
    /// url.Id = 120;
    /// // Set certain format conversion properties
    /// url.Height = 100;
    /// url.Width = 100;
    /// url.PreserveAspectRatio = true;
    /// // Print it to the screen
    /// Console.WriteLine(url);
    /// 
    /// // Read parameters from a given URL
    /// UrlBuilder url2 = UrlBuilder.ParseUrl(UrlBuilder.PreUrl + "id_120/" + UrlBuilder.PostUrl);
    /// 
    /// Console.WriteLine("Image " + url2.Id + " Width = " + url2.Width);
    /// </code>
    /// </example>
    public class UrlBuilder
    {
        // These are the name of the parameter which are to be written
        // between the _ characters.
        public const string ParameterId = "id";
        public const string ParameterConversionFormatId = "conversionFormat";
        public const string ParameterWidth = "width";
        public const string ParameterHeight = "height";
        public const string ParameterDpi = "dpi";
        public const string ParameterPreserveAspectRatio = "preserveAspectRatio";
        public const string ParameterWebSafe = "webSafe";
        public const string ParameterDownload = "download";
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

        // This is the path building the location
        private const string UrlPath = "ImageVault/Images";

        // This is the post url path
        private const string UrlFile = "ImageVaultHandler.aspx";

        // These are the parameters
        private Handlers.ImageScopes _scope = Handlers.ImageScopes.None;
        public Handlers.ImageScopes Scope
        {
            get { return _scope; }
        }

        /// <summary>
        /// Holds every URL parameter as a string. Per the class example, each entry is written as
        /// name_value and entries are joined by "/", as in "id_120/width_100". Custom parameters
        /// are stored here too.
        /// </summary>
        private HashtableString Parameters = new HashtableString();

        /// <summary>
        /// Gets the PreUrl string used by the ImageVault System. This string
        /// has to be in sync with the ImageVaultHandler.cs implementation.
        /// </summary>
        public static string PreUrl
        {
            get
            {
                // The handler must use this same path. ParseUrl and ParseDataForImageReferences
                // put it into a regex pattern unescaped, so regex characters in the base path keep
                // their regex meaning.
                return JScriptUtil.ApplicationBasePath + "ImageVault/Images/";
            }
        }
        /// <summary>
        /// Gets the PostUrl string used by the ImageVault System.
        /// </summary>
        public static string PostUrl
        {
            get { return UrlFile; }
        }

        // *************************************************************
        // Properties
        // *************************************************************

        /// <summary>
        /// Gets or sets the id in the database in the image URL. Returns 0 if not specified.
        /// </summary>
        public int Id
        {
            get { return StringUtil.ToInt(Parameters[ParameterId], 0); }
            set { Parameters[ParameterId] = "" + value; }
        }

        /// <summary>
        /// Gets or sets the width in the image URL. Returns 0 if not specified.
        /// </summary>
        public int Width
        {
            get { return StringUtil.ToInt(Parameters[ParameterWidth], 0); }
            set { Parameters[ParameterWidth] = "" + value; }
        }

        /// <summary>
        /// Gets or sets the height in the image URL. Returns 0 if not specified.
        /// </summary>
        public int Height
        {
            get { return StringUtil.ToInt(Parameters[ParameterHeight], 0); }
            set { Parameters[ParameterHeight] = "" + value; }
        }

        /// <summary>
        /// Gets or sets the DPI in the image URL. Returns 0 if not specified.
        /// </summary>
        public int Dpi
        {
            get { return StringUtil.ToInt(Parameters[ParameterDpi], 0); }
            set { Parameters[ParameterDpi] = "" + value; }
        }

        public int HistoryId
        {
            get { return Se.AlteTec.StringUtil.ToInt(Parameters[ParameterHistoryId], 0); }
            set { Parameters[ParameterHistoryId] = "" + value.ToString(); }
        }

        public int ConversionFormatId
        {
            get { return StringUtil.ToInt(Parameters[ParameterConversionFormatId], 0); }
            set { Parameters[ParameterConversionFormatId] = "" + value; }
        }

        public int OrderId
        {
            get { return StringUtil.ToInt(Parameters[ParameterOrderId], 0); }
            set { Parameters[ParameterOrderId] = "" + value; }
        }

        public bool PreserveAspectRatio
        {
            // A missing value counts as true. ToString drops the entry when true, so only "0" ever
            // appears in a URL.
            get { return Parameters[ParameterPreserveAspectRatio, "1"] != "0"; }
            set { Parameters[ParameterPreserveAspectRatio] = value ? "1" : "0"; }
        }

        public ConversionFormatTypes ConversionFormatType
        {
            get { return ConversionFormatTypeFactory.GetConversionFormatType(Parameters[ParameterConversionFormatType], ConversionFormatTypes.Original); }
            // Stored as the enum name. When the value is Original, ToString leaves it out.
            set { Parameters[ParameterConversionFormatType] = value.ToString(); }
        }

        public string ICCProfile
        {
            get { return Parameters[ParameterICCProfile, null]; }
            set { Parameters[ParameterICCProfile] = value;  }
        }

        private ImageStorageTypes _storageType = ImageStorageTypes.Original;
        /// <summary>
        /// Gets or sets the type of image storage. If this is not set
        /// the handler will default it to original if no filename is
        /// set and edited if a filename is set.
        /// </summary>
        public ImageStorageTypes StorageType
        {
            // Kept outside Parameters. It is written only when Filename is not null.
            get { return _storageType; }
            set { _storageType = value; }
        }

        private string _filename = null;
        /// <summary>
        /// Gets or sets the filename of an edited image.
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public bool Download
        {
            get 
            {
                return HasScope(Handlers.ImageScopes.Download); 
            }
            set 
            { 
                if (value)
                {
                    // Sets or clears only the Download bit and leaves the other scope flags as
                    // they are.
                    _scope = _scope | Handlers.ImageScopes.Download;
                }
                else
                {
                    _scope = _scope & ~Handlers.ImageScopes.Download;
                }
            }
        }


        // *************************************************************
        // Constructors
        // *************************************************************
        /// <summary>
        /// Default constructor used to create a new UrlBuilder object
        /// </summary>
        public UrlBuilder()
        {
        }

        // *************************************************************
        // Methods
        // *************************************************************
        public void AddImageScope(Handlers.ImageScopes scope)
        {
            _scope = _scope | scope;
        }
        public bool HasScope(Handlers.ImageScopes scope)
        {
            // True only when every bit of scope is set, so HasScope(None) is always true.
            return (Scope & scope) == scope;
        }


        public void AddCustomParameter(string key, string value)
        {
            Parameters[key] = value;
        }

        /// <summary>
        /// Print the UrlBuilder object as a string suitable for host machine
        /// </summary>
        public override string ToString()
        {
            // Scope
            if (Scope != Handlers.ImageScopes.None)
            {
                // We only need scope if it is different from the default scope
                Parameters[ParameterImageScope] = "" + (int)Scope;
            }
            else
            {
                // ToString changes Parameters on every call, so stale values from an earlier call
                // have to be removed here.
                Parameters.Remove(ParameterImageScope);
            }

            if (Filename != null)
            {
                Parameters[ParameterFilename] = Filename;
                Parameters[ParameterStorageType] = StorageType.ToString();
            }
            else
            {
                Parameters.Remove(ParameterFilename);
                Parameters.Remove(ParameterStorageType);
            }
            // Written only when a profile is set; null leaves it out of the URL.
            if (ICCProfile != null)
                Parameters[ParameterICCProfile] = ICCProfile;
            else
                Parameters.Remove(ParameterICCProfile);

            // Now remove the optional parameters if they are not present
            if (Id <= 0)
            {
                Parameters.Remove(ParameterId);
            }
            if (OrderId <= 0)
            {
                Parameters.Remove(ParameterOrderId);
            }
            if (ConversionFormatId <= 0)
            {
                Parameters.Remove(ParameterConversionFormatId);
            }
            if (HistoryId <= 0)
            {
                Parameters.Remove(ParameterHistoryId);
            }

            if (Width <= 0)
            {
                Parameters.Remove(ParameterWidth);
            }
            if (Height <= 0)
            {
                Parameters.Remove(ParameterHeight);
            }
            if (Dpi <= 0)
            {
                Parameters.Remove(ParameterDpi);
            }
            // A true value is the default and is not written; only false gets into the URL.
            if (PreserveAspectRatio)
            {
                Parameters.Remove(ParameterPreserveAspectRatio);
            }
            if (ConversionFormatType == ConversionFormatTypes.Original)
            {
                Parameters.Remove(ParameterConversionFormatType);
            }

            // Create a string and encode it
            string s = Parameters.ToString("_", 
                "/", new CoderDelegate(HttpUtility.UrlEncode));

            // Happens when nothing is set, for example a new UrlBuilder with Id 0 and no filename,
            // scope or custom parameter.
            if (s.Length == 0)
            {
                throw new System.ArgumentException("Can't create an empty ImageUrl");
            }
            // Example: id 120 with width 100 gives PreUrl +
            // "id_120/width_100/ImageVaultHandler.aspx", with the segment order set by
            // HashtableString.
            return PreUrl + s + "/" + PostUrl;
        }

        /// <summary>
        /// Parses the image urls from a html string
        /// </summary>
        /// <param name="data">The html text</param>
        /// <returns>An array of image parameters</returns>
        public static UrlBuilder[] ParseDataForImageReferences(string data)
        {
            // The lazy ".*?" ends each match at the first PostUrl, so several image URLs in one
            // HTML string become separate matches. No match gives an empty array.
            MatchCollection mc = Regex.Matches(data, PreUrl + ".*?" + PostUrl, RegexOptions.IgnoreCase);
            UrlBuilder[] result = new UrlBuilder[mc.Count];
            for (int i = 0; i < result.Length; i++)
            {
                string url = mc[i].Groups[0].Value;
                // ParseUrl returns null when nothing lies between PreUrl and PostUrl, so an entry
                // in the result can be null.
                result[i] = UrlBuilder.ParseUrl(url);
                
            }
            return result;
        }

        public static UrlBuilder ParseUrl(string url)
        {
            UrlBuilder result = null;
            // The pattern is not anchored, so text around the URL is ignored. The greedy "(.+)"
            // runs to the last PostUrl. Returns null when there is no match.
            Match match = Regex.Match(url, PreUrl + "(.+)" + PostUrl, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // Reverses the encoding done in ToString: "_" splits name from value and "/"
                // splits entries.
                HashtableString parms = HashtableString.Parse(match.Groups[1].Value, "_", "/", new CoderDelegate(HttpUtility.UrlDecode));
                result = new UrlBuilder();
                result.Id = StringUtil.ToInt(parms[ParameterId], 0);

                result.Filename = parms[ParameterFilename];
                result.StorageType = ImageStorageTypesParser.Parse(parms[ParameterStorageType], ImageStorageTypes.Original);

                result.OrderId = StringUtil.ToInt(parms[ParameterOrderId], 0);
                // Any positive order id overrides the storage type parsed just above.
                if (result.OrderId > 0)
                {
                    result.StorageType = ImageStorageTypes.ShoppingOrder;
                }
                result.HistoryId = StringUtil.ToInt32(parms[ParameterHistoryId], 0);
                result.ConversionFormatId = StringUtil.ToInt32(parms[ParameterConversionFormatId], 0);
                // The numeric or named "scope" value is combined with the separate flag
                // parameters. For those flags the key only has to be present; its value is not
                // read.
                result.AddImageScope(ParseImageScopes(parms[ParameterImageScope, null]));
                if (parms[ParameterIconThumb, null] != null)
                    result.AddImageScope(Handlers.ImageScopes.IconThumbnail);
                if (parms[ParameterSmallThumb, null] != null)
                    result.AddImageScope(Handlers.ImageScopes.SmallThumbnail);
                if (parms[ParameterBigThumb, null] != null)
                    result.AddImageScope(Handlers.ImageScopes.BigThumbnail);
                if (parms[ParameterLinkIconImage, null] != null)
                    result.AddImageScope(Handlers.ImageScopes.LinkIconImage);
                if (parms[ParameterDownload, null] != null)
                    result.AddImageScope(Handlers.ImageScopes.Download);

                result.Width = StringUtil.ToInt(parms[ParameterWidth], 0);
                result.Height = StringUtil.ToInt(parms[ParameterHeight], 0);
                // Same default as the property: anything but "0" means true.
                result.PreserveAspectRatio = parms[ParameterPreserveAspectRatio, "1"] != "0";
                result.Dpi = StringUtil.ToInt(parms[ParameterDpi], 0);
                result.ConversionFormatType = ConversionFormatTypeFactory.GetConversionFormatType(parms[ParameterConversionFormatType], ConversionFormatTypes.Original);
                result.ICCProfile = parms[ParameterICCProfile, null];
            }
            return result;
        }

        /// <summary>
        /// Accepts a number, a name, or a comma-separated list of names. Null and unknown names
        /// give None.
        /// </summary>
        public static Handlers.ImageScopes ParseImageScopes(string scope)
        {
            if (scope == null)
            {
                return Handlers.ImageScopes.None;
            }
            // First try to convert it to an int
            int intScope = Se.AlteTec.StringUtil.ToInt(scope, -1);

            // If it is an int
            if (intScope > -1)
            {
                return (Handlers.ImageScopes)intScope;
            }
            // Check if we have a comma seperated list
            else if (scope.IndexOf(",") != -1)
            {
                // Example: "thumbnail, download" gives Thumbnail | Download. Each part is trimmed
                // and lowercased by the recursive call.
                string[] types = scope.Split(',');
                Handlers.ImageScopes result = Handlers.ImageScopes.None;
                foreach (string type in types)
                {
                    result = result | ParseImageScopes(type);
                }
                return result;
            }
            else
            {
                // Matching ignores case and surrounding spaces.
                string keyScope = scope.Trim().ToLower();
                switch (keyScope)
                {
                    case "freetext": return Handlers.ImageScopes.FreeText;
                    case "imageproperty": return Handlers.ImageScopes.ImageProperty;
                    case "imagelist": return Handlers.ImageScopes.ImageList;
                    case "thumbnail": return Handlers.ImageScopes.Thumbnail;
                    case "download": return Handlers.ImageScopes.Download;
                    case "default": return Handlers.ImageScopes.Default;
                    case "big": return Handlers.ImageScopes.Big;
                    case "bigthumbnail": return Handlers.ImageScopes.BigThumbnail;
                    case "freetextrestricted": return Handlers.ImageScopes.FreeTextRestricted;
                    case "icon": return Handlers.ImageScopes.Icon;
                    case "iconthumbnail": return Handlers.ImageScopes.IconThumbnail;
                    case "small": return Handlers.ImageScopes.Small;
                    case "smallthumbnail": return Handlers.ImageScopes.SmallThumbnail;
                    case "systemrestricted": return Handlers.ImageScopes.SystemRestricted;
                    case "linkiconimage": return Handlers.ImageScopes.LinkIconImage;
                    default:
                        return Handlers.ImageScopes.None;
                }
            } 
        }

    }
}
