/*
 * Parses and builds the image URLs served under PreUrl, whose path is a run of key_value segments
 * separated by "/" and ending in a filename. The string constructor reads those segments into Id,
 * StorageType, HistoryId, image scopes and ConversionFormatId. CreateUrl goes the other way: it
 * settles on a conversion format, registering a new SYSTEM format when no existing one matches,
 * and for non-edited images makes sure a placeholder converted image exists. FindImagesInData
 * scans free text for such URLs, and GetFileName, GetFileNameWithoutExtension and GetExtension
 * derive the trailing filename when none is set.
 */
using System;
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using System.Text.RegularExpressions;
using Se.AlteTec;
using ImageStoreNET.Classes.Handlers;
using ImageVault;
using log4net;

namespace ImageStoreNET.Classes.Util
{
    public class ImprovedUrlBuilder : UrlBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataFactory));

        /// <summary>
        /// One lock makes the conversion-format match-then-register step atomic; the other guards
        /// adding placeholder converted images. Both are static, so they apply across all
        /// instances.
        /// </summary>
        private static readonly object ConversionFormatLock = new object();
        private static readonly object ConvertedDataObjectLock = new object();

        /// <summary>
        /// GetFileNameWithoutExtension truncates a bare filename to this many characters, so a
        /// 60-character name keeps its first 50.
        /// </summary>
        internal const int MaxFilenameLength = 50;

        public static string PreUrl
        {
            get { return DataFactory.ApplicationBasePath + "ImageVaultFiles/"; }
        }

        internal ImprovedUrlBuilder()
        {
        }

        /// <summary>
        /// Example: urlData "st_edited/photo.jpg" gives Filename "photo.jpg", and "st_edited/" is
        /// parsed with "_" between key and value and "/" between pairs, so key "st" maps to
        /// "edited". When the URL ends in "/", Filename is empty and the whole urlData is parsed.
        /// </summary>
        internal ImprovedUrlBuilder(string url)
        {
            if (url == null) throw new ArgumentNullException("url");

            string urlData = GetUrlData(url);

            if (urlData == null) throw new ArgumentException("The supplied url '" + url + "' is not a valid LegacyUrlBuilder url.");

            Filename = urlData.Substring(urlData.LastIndexOf("/") + 1);
            HashtableString hash = HashtableString.Parse(Filename.Length == 0 ? urlData : urlData.Replace(Filename, ""), "_", "/", HttpUtility.UrlDecode);

            Id = StringUtil.ToInt(hash[ParameterId], 0);

            // The short "st" key wins over ParameterStorageType; if neither parses, the storage
            // type is Original.
            StorageType = ImageStorageTypesParser.Parse(hash["st"] , ImageStorageTypesParser.Parse(hash[ParameterStorageType], ImageStorageTypes.Original));
            HistoryId = StringUtil.ToInt32(hash[ParameterHistoryId], 0);

            AddImageScope(ParseImageScopes(hash[ParameterImageScope, null]));
            if (hash[ParameterIconThumb, null] != null)
            {
                AddImageScope(ImageScopes.IconThumbnail);
            }

            if (hash[ParameterSmallThumb, null] != null)
            {
                AddImageScope(ImageScopes.SmallThumbnail);
            }

            if (hash[ParameterBigThumb, null] != null)
            {
                AddImageScope(ImageScopes.BigThumbnail);
            }

            if (hash[ParameterLinkIconImage, null] != null)
            {
                AddImageScope(ImageScopes.LinkIconImage);
            }

            if (hash[ParameterLegacyDownload, null] != null || hash["d", null] != null)
            {
                AddImageScope(ImageScopes.Download);
            }

            if (HasScope(ImageScopes.Download))
            {
                Download = true;
            }

            // These checks run in order and each overwrites the last, so when several thumbnail
            // scopes are present BigThumbnail decides the format. The explicit parameters are read
            // only if no thumbnail scope set an id, with ParameterConversionFormatId preferred
            // over the legacy key and 0 as the default.
            if (HasScope(ImageScopes.IconThumbnail))
            {
                ConversionFormatId = DataFactory.IconThumbnailFormat.ConversionFormatId;
            }
            if (HasScope(ImageScopes.SmallThumbnail))
            {
                ConversionFormatId = DataFactory.SmallThumbnailFormat.ConversionFormatId;
            }
            if (HasScope(ImageScopes.BigThumbnail))
            {
                ConversionFormatId = DataFactory.BigThumbnailFormat.ConversionFormatId;
            }
            if (ConversionFormatId == 0)
            {
                ConversionFormatId = StringUtil.ToInt32(hash[ParameterConversionFormatId], StringUtil.ToInt32(hash[ParameterLegacyConversionFormatId],0));
            }
        }

        protected override string CreateUrl()
        {
            // Example: Id 7 with Download and HistoryId 2 starts the path as PreUrl +
            // "id_7/d_1/historyId_2/".
            string str = PreUrl + "id_" + Id + "/";
            if (Download)
                str += "d_1/";
            if (HistoryId > 0)
                str += "historyId_" + HistoryId + "/";

            // A thumbnail scope replaces any format id already set. LinkIconImage sets only size
            // and WebSafe type, so unless an id was already set it goes on to the branch below
            // that looks up or creates a format.
            if (HasScope(ImageScopes.IconThumbnail))
            {
                ConversionFormatId = DataFactory.IconThumbnailFormat.ConversionFormatId;
                ConversionFormatType = DataFactory.IconThumbnailFormat.ConversionFormatType;
            }
            else if (HasScope(ImageScopes.SmallThumbnail))
            {
                ConversionFormatId = DataFactory.SmallThumbnailFormat.ConversionFormatId;
                ConversionFormatType = DataFactory.SmallThumbnailFormat.ConversionFormatType;
            }
            else if (HasScope(ImageScopes.BigThumbnail))
            {
                ConversionFormatId = DataFactory.BigThumbnailFormat.ConversionFormatId;
                ConversionFormatType = DataFactory.BigThumbnailFormat.ConversionFormatType;
            }
            else if (HasScope(ImageScopes.LinkIconImage))
            {
                Width = DataFactory.LinkIconWidth;
                Height = DataFactory.LinkIconHeight;
                ConversionFormatType = ConversionFormatTypes.WebSafe;
            }

            if (ConversionFormatId == 0)
            {
                // The -1 id and "SYSTEM" mark a format built from this builder's current size and
                // quality settings; after SetConversionFormat the code reads the id back from
                // newFormat.
                ConversionFormat newFormat = new ConversionFormat(-1, "SYSTEM", ConversionFormatType, Height, Width, Dpi, PreserveAspectRatio, UnsharpMask, true, ICCProfile, CompressionQuality, AspectRatio);
                // Holding the lock across both lookup and registration stops two requests with
                // identical settings from each registering their own format.
                lock (ConversionFormatLock)
                {
                    ConversionFormat found = DataFactory.AllConversionFormats.GetMatchingConversionFormat(newFormat);

                    if (found == null)
                    {
                        DataFactory.SetConversionFormat(newFormat);
                        ConversionFormatId = newFormat.ConversionFormatId;
                        ConversionFormatType = newFormat.ConversionFormatType;
                    }
                    else
                    {
                        ConversionFormatId = found.ConversionFormatId;
                        ConversionFormatType = found.ConversionFormatType;
                    }
                }
            }
            else
            {
                ConversionFormatType = DataFactory.AllConversionFormats.GetConversionFormatByConversionFormatId(ConversionFormatId).ConversionFormatType;
            }

            // Edited and temporary URLs keep the supplied Filename as is and omit the cf segment
            // when the id is 0.
            if (StorageType == ImageStorageTypes.Edited || StorageType == ImageStorageTypes.Temporary)
            {
                if (ConversionFormatId != 0)
                {
                    str += "cf_" + ConversionFormatId + "/st_" + StorageType.ToString().ToLower() + "/" + Filename;
                }
                else
                {
                    str += "st_" + StorageType.ToString().ToLower() + "/" + Filename;
                }
            }
            else //Fast fake file urls
            {
                try
                {
                    // Double-checked: the first test avoids taking the lock in the common case,
                    // and the repeat inside the lock ensures only one thread adds the empty
                    // converted image. Any exception is only logged, and the URL is still built.
                    if (DataFactory.GetConvertedDataObject(Id, ConversionFormatId) == null)
                    {
                        lock (ConvertedDataObjectLock)
                        {
                            if (DataFactory.GetConvertedDataObject(Id, ConversionFormatId) == null)
                            {
                                DataFactory.AddEmptyConvertedImage(Id, ConversionFormatId);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Trying to create URL to nonexisting image with Id = " + Id + ", ConversionFormatId = " + ConversionFormatId, e);
                }
                if (string.IsNullOrEmpty(Filename))
                {
                    Filename = GetFileName(Id, ConversionFormatType, DataFactory);
                }
                // Example: with id 5 and Filename "photo.jpg" the result ends in
                // ParameterConversionFormatId + "_5/photo.jpg".
                str = String.Format("{0}{1}_{2}/{3}", str, ParameterConversionFormatId, ConversionFormatId, Filename);
            }
            return str;
        }

        protected override UrlBuilder[] FindImagesInData(string data)
        {
            // Each match is PreUrl followed by the shortest run of non-space characters up to a
            // "~", "<", double quote, whitespace or end of text; trailing "<", quote and space are
            // trimmed before parsing.
            MatchCollection mc = Regex.Matches(data, PreUrl + @"\S+?(:?[~<""\s]|$)", RegexOptions.IgnoreCase);

            UrlBuilder[] builders = new UrlBuilder[mc.Count];

            for (int i = 0; i < builders.Length; i++)
            {
                string foundURL = mc[i].Groups[0].Value.TrimEnd(new char[]{'<', '"', ' '});
                builders[i] = ParseUrl(foundURL);
            }

            return builders;
        }

        /// <summary>
        /// When the data object is missing, an existing Filename or "image.jpg" is returned.
        /// Otherwise the name comes from the original filename or the metadata default value,
        /// depending on the factory setting. Example: id 7, raw "Sunset.tif", Jpeg format and id
        /// prefixing on gives "7-Sunset.jpg", assuming the restriction step leaves "Sunset"
        /// unchanged.
        /// </summary>
        internal string GetFileName(int id, ConversionFormatTypes format, IDataFactory df)
        {
            DataObject obj;
            df.GetDataObject(id, out obj);
            if (obj == null)
            {
                if (!string.IsNullOrEmpty(Filename)) return Filename;
                return "image.jpg";
            }
            string raw = df.UseOriginalFilenameAsContentDisposition ? obj.OriginalFilename : obj.MetaDataDefaultValue;
            string bare = GetFileNameWithoutExtension(raw);
            if (ImageStoreNET.Classes.Data.DataFactory.Instance.AddIdToContentDisposition)
            {
                bare = string.Format("{0}-{1}", id, bare);
            }
            string ext = GetExtension(obj.OriginalFileExtension, format);
            return string.Format("{0}.{1}", bare, ext);
        }

        /// <summary>
        /// A Filename already on the builder takes precedence over rawFilename. Only the last
        /// extension is stripped, so "a.b.png" becomes "a.b". Names that end up empty, "_" or "-"
        /// become "image", and spaces are encoded as %20.
        /// </summary>
        internal string GetFileNameWithoutExtension(string rawFilename)
        {
            string filename;
            if (!string.IsNullOrEmpty(Filename)) filename = Filename;
            else filename = rawFilename ?? "image";
            string retval = filename;
            retval = Regex.Replace(retval, @"\.[^\.]*$", "", RegexOptions.Compiled);
            retval = IVStringUtil.MakeRestrictedString(retval);
            if (retval.Length > MaxFilenameLength) retval = retval.Substring(0, MaxFilenameLength);
            if (retval == "" || retval == "_" || retval == "-") retval = "image";
            return retval.Replace(" ", "%20");
        }

        internal string GetExtension(string originalExtension, ConversionFormatTypes format)
        {
            // A missing extension or "unknown" is treated as "jpg". WebSafe keeps jpg/jpeg and gif
            // and maps everything else, such as "TIFF", to "png"; enum values not listed fall
            // through to the format's own name in lower case.
            if (string.IsNullOrEmpty(originalExtension) || "unknown" == originalExtension) originalExtension = "jpg";
            switch (format)
            {
                case ConversionFormatTypes.Original:
                    return IVStringUtil.MakeRestrictedString(originalExtension);

                case ConversionFormatTypes.Jpeg:
                    return "jpg";
                case ConversionFormatTypes.WebSafe:
                    switch (originalExtension.ToLower())
                    {
                        case "jpg":
                        case "jpeg":
                            return "jpg";
                        case "gif":
                            return "gif";
                        default:
                            return "png";
                    }
                case ConversionFormatTypes.Unknown:
                    return IVStringUtil.MakeRestrictedString(originalExtension);
            }
            return IVStringUtil.MakeRestrictedString(format.ToString()).ToLower();
        }

        public static bool IsValidUrl(string url)
        {
            return GetUrlData(url) != null;
        }

        private static string GetUrlData(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;

            // The pattern is not anchored, so PreUrl may appear after a scheme and host. The group
            // captures at least one character, stopping at the first "?" or end of string.
            // IgnorePatternWhitespace makes the layout and # comments inside the pattern inert.
            Match urlMatch = Regex.Match(url,
                                         PreUrl + @"
(.+?) #pre url followed by more than one + character . as few as possible ?
(?:\?|$) #followed by the first instance of a ? or end of line (whatever comes first, )
",
                                         RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase);

            if (!urlMatch.Success) return null;

            string urlData = urlMatch.Groups[1].Value;
            return urlData;
        }
    }
}
