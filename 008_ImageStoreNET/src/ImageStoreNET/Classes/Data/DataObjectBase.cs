using System.Diagnostics.CodeAnalysis;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for DataObjectBase.
    /// </summary>
    public class DataObjectBase
    {
        public const string UnknownFileExtension = "unknown";

        private readonly int _id;
        /// <summary>
        /// The unique id of a DataObject.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        public string Filename { get; set; }
        /// <summary>
        /// The name of the file that was selected/uploaded by the user before it was converted.
        /// </summary>
        private readonly string _originalFilename;
        public string OriginalFilename
        {
            get { return _originalFilename; }
        }
        private DataObjectFormatInformation _formatInfo;
        public DataObjectFormatInformation FormatInfo
        {
            // With no stored info, a new DataObjectFormatInformation is built on every read and is
            // never kept. Each property that goes through FormatInfo therefore gets a fresh
            // instance.
            get { return _formatInfo ?? (new DataObjectFormatInformation(this.Id)); }
            set { _formatInfo = value; }
        }

        ///<summary>
        /// Returns true if the data object is considered to be an image.
        ///</summary>
        ///<remarks>Requires a call to the DataFactory</remarks>
        public bool IsImage
        {
            get { return FormatInfo.IsImage; }
        }

        public bool IsNoneConvertable
        {
            get
            {
                // The file counts as non-convertable only when its extension is found in the list.
                return (DataFactory.Instance.NoneConvertableFileTypes.GetIndex(FormatInfo.Extension) > -1);
            }
        }

        private string _originalFileExtension;
        /// <summary>
        /// Returns the original file name extension e.g. .gif or .jpg
        /// </summary>
        public string OriginalFileExtension
        {
            get
            {
                // Worked out once. A null or empty extension becomes "unknown", so this property
                // never returns null or empty.
                if (_originalFileExtension == null)
                {
                    _originalFileExtension = FormatInfo.Extension;
                    if (string.IsNullOrEmpty(_originalFileExtension))
                    {
                        _originalFileExtension = UnknownFileExtension;
                    }
                }
                return _originalFileExtension;
            }
        }

        private bool _isEditable;
        private bool _isEditableChecked;
        public bool IsEditable
        {
            get
            {
                // Computed on the first read only. A FormatInfo assigned later does not change the
                // result.
                if (!_isEditableChecked)
                {
                    _isEditableChecked = true;
                    _isEditable = IsImage;
                }
                return _isEditable;
            }
        }

        public DataObjectBase(int id, string filename, string originalFilename, DataObjectFormatInformation formatInfo)
        {
            _id = id;
            Filename = filename;
            _originalFilename = originalFilename;
            _formatInfo = formatInfo;
        }

        ///<remarks>Requires a call to the DataFactory</remarks>
        public virtual string Format
        {
            get { return FormatInfo.Format; }
        }
        ///<remarks>Requires a call to the DataFactory</remarks>
        public int Width
        {
            get { return FormatInfo.Width; }
        }
        ///<remarks>Requires a call to the DataFactory</remarks>
        public int Height
        {
            get { return FormatInfo.Height; }
        }

        private long _physicalFileSize = -1;
        public long PhysicalFileSize
        {
            get
            {
                // -1 is the "not yet loaded" marker. If FileSize itself returns -1, it is looked
                // up again on every read.
                if (_physicalFileSize == -1)
                {
                    _physicalFileSize = FormatInfo.FileSize;
                }
                return _physicalFileSize;
            }
        }

        private bool? _isWebSafe;
        public bool IsWebSafe
        {
            get
            {
                // Computed once and then reused, like the other lazy values here.
                if (!_isWebSafe.HasValue)
                {
                    _isWebSafe = ImageUtil.IsImageWebSafe(OriginalFilename,
                         OriginalFileExtension, this.FormatInfo.ColorSpace);
                }
                return _isWebSafe.Value;
            }
        }

    }

}
