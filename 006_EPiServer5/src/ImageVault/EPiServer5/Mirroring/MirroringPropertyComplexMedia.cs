/*
 * Handles mirroring for a raw property value that begins with a numeric file id followed by a
 * comma. On export, SetImageFileName appends an "exp:" marker with a path under the mirroring
 * virtual path, and IsExported and IsImported test for that marker. On import, SetNewId strips the
 * marker and replaces the leading id. The id is read back through the data factory, or built into
 * a URL to fetch the file. The storage type and conversion format hooks return defaults and leave
 * the value unchanged.
 */
using System;
using System.IO;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;

namespace ImageVault.EPiServer5.Mirroring
{
    /// <summary>
    /// Handles complex media properties when pages are mirrored between sites.
    /// </summary>
    internal class MirroringPropertyComplexMedia : IMirroringProperty
    {
        public DataObject GetDataObject(RawProperty rawProperty) {
            try {
                // Takes the text before the first comma as the id; a missing comma or non-numeric
                // text throws, and the catch returns null.
                Int32 id = Int32.Parse(rawProperty.Value.Substring(0, rawProperty.Value.IndexOf(",")));
                DataObject dataObject;
                DataFactory.Instance.GetDataObject(id, out dataObject);
                return dataObject;
            } catch {
                return null;
            }
        }

        public FileInfo GetExportingFile(RawProperty rawProperty) {
            try {
                UrlBuilder urlBuilder = UrlBuilder.Create();
                urlBuilder.Id = Int32.Parse(rawProperty.Value.Substring(0, rawProperty.Value.IndexOf(",")));
                return ImageStoreNET.PluginStartup.ParseUrlAndGetImage(urlBuilder.ToString());
            } catch {
                return null;
            }
        }

        public String GetVirtualFilename(RawProperty rawProperty) {
            String value = rawProperty.Value;
            // Returns the text after the last "exp:"; e.g. "12,x exp:/m/a.jpg" gives "/m/a.jpg".
            // Without a marker, LastIndexOf gives -1, so the text from index 3 on is returned.
            return value.Substring(value.LastIndexOf("exp:") + 4);
        }

        public RawProperty SetNewId(RawProperty rawProperty, String newId) {
            String value = rawProperty.Value;
            if (value.Contains("exp:")) {
                value = value.Substring(0, value.IndexOf("exp:"));
            }
            // Keeps everything from the first comma on and puts the new id in front; e.g. "12,abc"
            // with "40" becomes "40,abc".
            value = newId + value.Substring(value.IndexOf(","));
            rawProperty.Value = value;
            return rawProperty;
        }

        public Boolean IsImported(RawProperty rawProperty) {
            return !rawProperty.Value.Contains("exp:");
        }

        public Boolean IsExported(RawProperty rawProperty) {
            return rawProperty.Value.Contains("exp:");
        }

        public RawProperty SetImageFileName(RawProperty rawProperty, String filename) {
            String value = rawProperty.Value;
            if (value != null) {
                if (value.Contains("exp:")) {
                    value = value.Substring(0, value.IndexOf("exp:"));
                }
                // Any earlier marker is cut off first, so repeated calls leave only one, and the
                // path gets a trailing slash before the file name.
                rawProperty.Value = value + "exp:" + UriUtil.EnsureSlashAtEnd(DataFactory.Instance.MirroringVirtualPath) + filename;
            }
            return rawProperty;
        }

        public ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty) {
            return default(ImageStorageTypes);
        }

        public ConversionFormat GetExportConversionFormat(RawProperty rawProperty) {
            return null;
        }

        public RawProperty SetImportConversionFormat(RawProperty rawProperty, Int32 formatId) {
            return rawProperty;
        }

        public RawProperty Initialize(object sender, TransformPropertyEventArgs e) {
            return e.PropertySource;
        }
    }
}
