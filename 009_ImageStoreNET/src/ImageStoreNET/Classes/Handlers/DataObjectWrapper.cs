/*
 * Bundles a data object with its storage type and, optionally, the file on disk that holds it. The
 * shorter constructors pass Original as the storage type and null as the file. FileName prefers
 * the file's own name and otherwise uses the data object's filename.
 */
using System.IO;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Handlers
{
    /// <summary>
    /// Wrapper for dataobjects and there files
    /// </summary>
    public class DataObjectWrapper
    {
        public DataObjectBase DataObject = null;
        public ImageStorageTypes StorageType = ImageStorageTypes.Original;
        private FileInfo _originalFile = null;
        public string FileName
        {
            get
            {
                // Checks the file first, then the data object; if neither was given, the result is
                // null.
                if ( this._originalFile != null ) return this._originalFile.Name;
                else if ( this.DataObject != null ) return this.DataObject.Filename;
                else return null;
            }
        }
        public FileInfo OriginalFile
        {
            get
            {
                return this._originalFile;
            }
        }
        public DataObjectWrapper(DataObjectBase dataObject) : this( dataObject, ImageStorageTypes.Original)
        {
        }
        public DataObjectWrapper(DataObjectBase dataObject, ImageStorageTypes storageType) : this(dataObject, storageType, null)
        {
        }
        public DataObjectWrapper(DataObjectBase dataObject, ImageStorageTypes storageType, FileInfo originalFile)
        {
            this.DataObject = dataObject;
            this.StorageType = storageType;
            this._originalFile = originalFile;
        }
    }
}
