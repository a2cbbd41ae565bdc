/*
 * Bundles a data object with an ImageStorageTypes value and, optionally, a FileInfo for the
 * original file. FileName prefers that file's name, falls back to the data object's Filename, and
 * is null when neither is set.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ImageStoreNET.Classes.Data;

namespace  ImageStoreNET.Classes.Handlers
{
    public class DataObjectWrapper
    {
		public DataObjectBase DataObject;
		public ImageStorageTypes StorageType;
        /// <summary>
        /// Set only by the constructor, so OriginalFile never changes after creation.
        /// </summary>
        private readonly FileInfo _originalFile;

        public string FileName
        {
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "We check for both null cases.")]
            get
            {
                return _originalFile != null ? _originalFile.Name : DataObject != null ? DataObject.Filename : null;
            }
        }

        public FileInfo OriginalFile
        {
            get { return _originalFile; }
        }

        /// <summary>
        /// Defaults to the Original storage type and no original file.
        /// </summary>
        public DataObjectWrapper(DataObjectBase dataObject)
            : this(dataObject, ImageStorageTypes.Original)
        {
        }

        public DataObjectWrapper(DataObjectBase dataObject, ImageStorageTypes storageType)
            : this(dataObject, storageType, null)
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "We don't need to check for null.")]
        public DataObjectWrapper(DataObjectBase dataObject, ImageStorageTypes storageType, FileInfo originalFile)
        {
            DataObject = dataObject;
            StorageType = storageType;
            _originalFile = originalFile;
        }
    }
}
