using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;

namespace ImageStoreNET.Classes.Data
{
    public class DataObjectFormatInformation
    {
        public int DataObjectID { get; set; }
        public string Format { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public long FileSize { get; set; }
        public string Depth { get; set; }
        public int Resolution { get; set; }
        public string ColorSpace { get; set; }
        public string Extension { get; set; }
        public bool Drawable { get; set; }
        public bool ContainsColorProfile { get; set; }
        public string Filename { get; set; }
        public string EditorFilename { get; set; }

        public int EditorWidth { get; set; }
        public int EditorHeight { get; set; }

        public string ClientSideUndoScript { get; set; }

        private string _formatedFileSize;
        public string FormatedFileSize
        {
            get
            {
                // The formatted text is built from FileSize on first read and then kept, so
                // changing FileSize later leaves the old text; assigning null here makes the next
                // read format it again.
                return _formatedFileSize ?? (_formatedFileSize = DataFactory.ConvertFileSize(FileSize));
            }
            set { _formatedFileSize = value; }
        }

        private Hashtable _asHash;
        [XmlIgnore]
        public Hashtable AsHash
        {
            get
            {
                // The table is built on first access and then reused, so it holds the values as
                // they were then and later property changes do not show up in it.
                Hashtable hash = this._asHash;
                if (hash == null)
                {
                    DataObjectFormatInformation son = this;
                    Hashtable tmpHash = new Hashtable();
                    // Every value is stored as a string, and Hashtable.Add throws on a repeated
                    // key, so each key here must stay distinct.
                    tmpHash.Add("Format", Format);
                    tmpHash.Add("Width", Width.ToString());
                    tmpHash.Add("Height", Height.ToString());
                    // This entry holds the formatted size text, not the raw byte count.
                    tmpHash.Add("FileSize", FormatedFileSize);
                    tmpHash.Add("Depth", Depth);
                    tmpHash.Add("Resolution", Resolution.ToString());
                    tmpHash.Add("ColorSpace", ColorSpace);
                    tmpHash.Add("Extension", Extension);
                    tmpHash.Add("Drawable", Drawable ? "true" : "false");
                    tmpHash.Add("ContainsColorProfile", ContainsColorProfile ? "true" : "false");
                    hash = son._asHash = tmpHash;
                }
                return hash;
            }
        }

        [XmlIgnore]
        public bool IsImage
        {
            get
            {
                // The null checks run before anything else so that Extension.ToLower below is
                // never called on null.
                if (Format == null || Format.Equals("MOVIE")) return false;
                // The extension is lowercased before the lookup, so entries in the list only match
                // if they are lowercase.
                if (Extension == null || DataFactory.Instance.NoneConvertableFileTypes.GetIndex(Extension.ToLower()) > -1)
                    return false; // Special non convertable file types end up here as well.
                if (!Drawable) return false; //Files we can't draw aren't images.
                return true;
            }
        }

        /// <summary>
        /// Creates a new DataObjectFormatInformation object
        /// </summary>
        /// <param name="dataobjectID">The Id of the DataObject it represents.</param>
        /// <param name="format"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fileSize"></param>
        /// <param name="depth"></param>
        /// <param name="resolution"></param>
        /// <param name="colorSpace"></param>
        /// <param name="extension"></param>
        /// <param name="drawable"></param>
        /// <param name="containsColorProfile"></param>
        public DataObjectFormatInformation(int dataobjectID, string format, int width, int height, long fileSize, string depth, int resolution, string colorSpace, string extension, bool drawable, bool containsColorProfile)
        {
            this.DataObjectID = dataobjectID;
            this.Format = format;
            this.Width = width;
            this.Height = height;
            this.FileSize = fileSize;
            this.Depth = depth;
            this.Resolution = resolution;
            this.ColorSpace = colorSpace;
            this.Extension = extension;
            this.Drawable = drawable;
            this.ContainsColorProfile = containsColorProfile;
        }

        /// <summary>
        /// Creates a new, empty DataObjectFormatInformation object
        /// </summary>
        /// <param name="dataObjectID">The Id of the DataObject it represents.</param>
        public DataObjectFormatInformation(int dataObjectID)
        {
            this.DataObjectID = dataObjectID;
        }

        /// <summary>
        /// Creates a new, empty DataObjectFormatInformation object
        /// </summary>
        public DataObjectFormatInformation()
        {
        }


        /// <summary>
        /// Loads DataObjectFormatInformation from a file.
        /// Returns null if file is null or does not exist.
        /// </summary>
        /// <param name="file"></param>
        /// <returns>Returns DataObjectFormatInformation from file. Might return null</returns>
        public static DataObjectFormatInformation Load(FileInfo file)
        {
            if (file == null)
                return null;
            if (!file.Exists)
            {
                // FileInfo keeps the state it read when created or last refreshed, so refreshing
                // once catches a file that appeared since then.
                file.Refresh();
                if (!file.Exists)
                {
                    return null;
                }
            }
            // This is reached only for a file that exists.
            DataObjectFormatInformation info = DataFactory.Instance.LoadDataObjectFormatInformation(file);
            return info;
        }
    }
}
