/*
 * Converts ImageVault image property values between their stored URL form and the form used when
 * pages are mirrored to another site. On export, SetImageFileName appends a "~exp:" marker, then
 * the mirroring virtual path and a file name. IsExported, IsImported and GetVirtualFilename check
 * for that marker and read what follows it. On import, SetNewId and GetImportImageStorageTypes cut
 * off the marker and the query string so that UrlBuilder parses only the image path. SetNewId then
 * writes the new id and puts the query string back. The conversion-format members and Initialize
 * return the property unchanged, or null.
 */
using System;

using EPiServer.Data;
using EPiServer.Core;
using EPiServer.Core.Transfer;

using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

using System.IO;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec;

namespace ImageVault.EPiServer5.Mirroring
{
    class MirroringPropertyImageType : IMirroringProperty
    {
        #region IMirroringProperty Members

        /// <summary>
        /// Parses the whole raw value with UrlBuilder, looks up its Id through DataFactory and
        /// returns the object as the out parameter gives it.
        /// </summary>
        public DataObject GetDataObject(RawProperty rawProperty)
        {
            UrlBuilder ub = UrlBuilder.ParseUrl(rawProperty.Value);
            DataObject dob;
            DataFactory.Instance.GetDataObject(ub.Id, out dob);
            return dob;
        }

        public FileInfo GetExportingFile(RawProperty rawProperty)
        {
            return ImageStoreNET.PluginStartup.ParseUrlAndGetImage(rawProperty.Value);
        }

        /// <summary>
        /// Returns everything after the last "exp:" marker, so "x.jpg~exp:/mirror/a.jpg" gives
        /// "/mirror/a.jpg".
        /// </summary>
        public string GetVirtualFilename(RawProperty rawProperty)
        {
            string val = rawProperty.Value;

            return val.Substring(val.LastIndexOf("exp:") + 4);
        }

        /// <summary>
        /// Resets the ImageStoreNET QueryString parameter so that the image is imported as a new one.
        /// </summary>
        /// <param name="rawProperty"></param>
        /// <returns>The raw property object</returns>
        public RawProperty SetNewId(RawProperty rawProperty, string newId)
        {
            string val = rawProperty.Value;

            // If newId is not an integer, TryParse leaves ivid at 0, and the Original branch below
            // writes that 0.
            int ivid;
            int.TryParse(newId, out ivid);
            
            // Remove virtual url
            if (val.Contains("exp:"))
                val = val.Substring(0, val.IndexOf("exp:") - 1);

            // Remove and store querystring
            string querystring = "";
            // The "- 1" above also drops the "~" that SetImageFileName puts before "exp:". The
            // query string is split off here so UrlBuilder sees only the path, and it is appended
            // again after the id is rewritten.
            if (val.Contains("?"))
            {
                querystring = val.Substring(val.IndexOf("?"));
                // remove querystring
                val = val.Substring(0, val.IndexOf("?"));
            }

            UrlBuilder ub = UrlBuilder.ParseUrl(val);
            
            // For a stored copy that is not the original, the id becomes -1 and newId becomes the
            // file name, so the image imports as a new file. Matching "~id~" tokens in the query
            // string get the same -1.
            if (ub.StorageType != ImageStorageTypes.Original)
            {
                // Change file name to possible new destination.
                if (querystring.Contains("~" + ub.Id + "~"))
                    querystring = querystring.Replace("~" + ub.Id + "~", "~-1~");

                //Filename cannot be null
                ub.Filename = newId;
                ub.Id = -1;
            }
            else
            {
                //Update id in querystring as well.
                if (querystring.Contains("~" + ub.Id + "~"))
                    querystring = querystring.Replace("~" + ub.Id + "~", "~" + ivid + "~");

                // An original image keeps its path and only takes the parsed numeric id, both in
                // the URL and in the query string.
                ub.Id = ivid; // update id to be the defined.
            }

            rawProperty.Value = ub.ToString() + querystring;

            return rawProperty;
        }

        public bool IsImported(RawProperty rawProperty)
        {
            // Always the opposite of IsExported: a value without the marker counts as imported.
            return !rawProperty.Value.Contains("exp:");
        }

        public bool IsExported(RawProperty rawProperty)
        {
            return rawProperty.Value.Contains("exp:");
        }

        /// <summary>
        /// Adds "exp:filename" to the original URI
        /// </summary>
        /// <param name="rawProperty"></param>
        /// <returns></returns>
        public RawProperty SetImageFileName(RawProperty rawProperty, string filename)
        {
            string val = rawProperty.Value;
            if (val != null)
            {
                // Cutting an existing marker first means repeated calls leave only one "~exp:"
                // part on the value.
                if (val.Contains("exp:"))
                    val = val.Substring(0, val.IndexOf("exp:") - 1);

                rawProperty.Value = val + "~exp:" + UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename;
            }

            return rawProperty;
        }

        public ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty)
        {
            string val = rawProperty.Value;

            // Remove virtual url
            if (val.Contains("exp:"))
                val = val.Substring(0, val.IndexOf("exp:") - 1);

            // Remove querystring
            if (val.Contains("?"))
            {
                // remove querystring
                val = val.Substring(0, val.IndexOf("?"));
            }

            UrlBuilder ub = UrlBuilder.ParseUrl(val);
            // Only External is kept as it is; any other storage type is reported as Original for
            // the import.
            if (ub.StorageType == ImageStorageTypes.External)
                return ImageStorageTypes.External;
            else
                return ImageStorageTypes.Original;
        }

        public ConversionFormat GetExportConversionFormat(RawProperty rawProperty)
        {
            // No conversion format is given on export, and SetImportConversionFormat ignores
            // formatId.
            return null;
        }

        public RawProperty SetImportConversionFormat(RawProperty rawProperty, int formatId)
        {
            return rawProperty;
        }

        public RawProperty Initialize(object sender, TransformPropertyEventArgs e)
        {
            return e.PropertySource;
        }

        #endregion
    }
}
