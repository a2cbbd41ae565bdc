/*
 * Wraps a stored item's id, stored and original file names and format-info string, and derives
 * facts from them on first read: a parsed FormatInfo, the lowercase file extension, whether the
 * item can be edited, and the size of its file in the image folder. Each derived value is cached
 * in a private field, so later reads return the first result.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Se.AlteTec;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public class DataObjectBase
    {
        private int _id;
        private string _filename;
        private string _formatInfo;
        private string _originalFilename;
        private FormatInfo _formatInfoHash;

        /// <summary>
        /// A null extension, the false _isEditableChecked flag and the -1 size mark values that
        /// have not been computed yet.
        /// </summary>
        private string _originalFileExtension = null;
        private bool _isEditable = false;
        private bool _isEditableChecked = false;
        private long _physicalFileSize = -1;

        public int Id
        {
            get { return _id; }
        }
        public string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }
        public string FormatInfo
        {
            get { return _formatInfo; }
            set {_formatInfo = value;}
        }
        public string OriginalFilename
        {
            get { return _originalFilename; }

        }
        public FormatInfo FormatInfoHash
        {
            get
            {
                // The format-info string is parsed only on the first access; Format, Width, Height
                // and IsImage all read this one cached object.
                if(_formatInfoHash == null)
                    _formatInfoHash = new FormatInfo(this.FormatInfo);

                return _formatInfoHash;
            }
        }

        public bool IsImage
        {
            get
            {
                return FormatInfoHash.IsImage;
            }
        }

        public bool IsNoneConvertable
        {
            get
            {
                // The item counts as non-convertable when its extension is found in the factory's
                // list, that is, when GetIndex returns a non-negative index.
                return DataFactory.Instance.NoneConvertableFileTypes.GetIndex(this.OriginalFileExtension) > -1;
            }
        }

        public string OriginalFileExtension
        {
            get
            {
                // The extension is taken from the stored Filename after the last dot and
                // lowercased, e.g. "a.b.JPG" gives "jpg", while a name without a dot gives
                // "unknown".
                if (_originalFileExtension == null)
                {
                    if(this.Filename.IndexOf(".") > -1)
                        _originalFileExtension = this.Filename.Substring(this.Filename.LastIndexOf(".") + 1).ToLower();
                    else
                        _originalFileExtension = "unknown";
                }
                return _originalFileExtension;
            }
        }

        public bool IsEditable
        {
            get
            {
                // Any extension on the non-editable list gives false; otherwise the result follows
                // IsImage. The comparison is case-sensitive against the already lowercased
                // extension.
                if (_isEditableChecked == false)
                {
                    string[] nonEditableExtensions = ConstantStore.NoneEditableFileExtensions;
                    string extension = this.OriginalFileExtension;
                    for (int i = 0; i < nonEditableExtensions.Length; i++)
                    {
                        if(nonEditableExtensions[i].Equals(extension))
                        {
                            _isEditable = false;
                            _isEditableChecked = true;
                            break;
                        }
                    }

                    if(!_isEditableChecked)
                        _isEditable = IsImage;

                    _isEditableChecked = true;
                }
                return _isEditable;
            }
        }

        public virtual string Format
        {
            get { return FormatInfoHash.Format; }
        }
        public int Width
        {
            get { return FormatInfoHash.Width; }
        }
        public int Height
        {
            get { return FormatInfoHash.Height; }
        }

        public long PhysicalFileSize
        {
            get
            {
                // The file is looked up as ImageFolder plus Filename; FileInfo.Length throws if
                // that file does not exist, and nothing is cached then.
                if (_physicalFileSize == -1)
                {
                    FileInfo file = new FileInfo(DataFactory.Instance.ImageFolder.FullName + "\\" + this.Filename);
                    _physicalFileSize = file.Length;
                    file = null;
                }
                return _physicalFileSize;
            }
        }

        /// <summary>
        /// Values are stored as given; every derived property is computed later, on demand.
        /// </summary>
        public DataObjectBase(int id, string filename, string originalFilename, string formatInfo)
        {
            _id = id;
            _filename = filename;
            _originalFilename = originalFilename;
            _formatInfo = formatInfo;
        }
    }
}
