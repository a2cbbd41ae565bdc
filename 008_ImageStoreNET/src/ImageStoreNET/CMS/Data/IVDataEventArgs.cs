/*
 * Event arguments that describe an operation on a file or album, identified by a FileInfo, a
 * numeric ID or both, with its event type. They also carry a Cancel flag and reason that a
 * receiver can set, plus metadata, categories, a target ID and alt text.
 */
using System;
using ImageStoreNET.Classes.Data;
using System.IO;


namespace ImageStoreNET.CMS.Data
{

    public class IVDataEventArgs : EventArgs
    {
        // Private
        private bool _canBeCanceled = true;




        #region Constructors

        /// <summary>
        /// Leaves ID at 0, File and other references null, and EventType at None.
        /// </summary>
        public IVDataEventArgs()
        {
        }

        /// <summary>
        /// Chains to the full constructor with a null file.
        /// </summary>
        public IVDataEventArgs(int id, IVEventTypes eventType) : this(null, id, eventType)
        {
        }

        /// <summary>
        /// Chains to the full constructor with ID 0.
        /// </summary>
        public IVDataEventArgs(FileInfo file, IVEventTypes eventType) : this(file, 0, eventType)
        {
        }

        public IVDataEventArgs(FileInfo file, int id, IVEventTypes eventType)
        {
            ID = id;
            File = file;
            EventType = eventType;
        }

        #endregion


        #region Properties
        
        public int ID { get; set; }
        public FileInfo File { get; set; }
        public IVEventTypes EventType { get; internal set; }
        /// <summary>
        /// No constructor sets this, so it reads PostedFile, the zero value, until it is set
        /// internally.
        /// </summary>
        public IVUploadFileMethod UploadMethod { get; internal set; }
        public bool Cancel { get; set; }
        public string CancelReason { get; set; }
        public bool CanBeCanceled { get { return _canBeCanceled; } internal set { _canBeCanceled = value; } }
        public IMetaDataList MetaData { get; set; }
        public ICategoryList Categories { get; set; }
        public int TargetID { get; set; }
        public string AltText { get; set; }

        #endregion

        #region Enums
        
        /// <summary>
        /// Each nonzero value is a distinct power of two, so every type occupies its own bit.
        /// </summary>
        public enum IVEventTypes
        {
            None = 0,
            UploadFile = 1,
            AddFileToImageVault = 2,
            UpdateFile = 4,
            DeleteFile = 8,
            NewAlbum = 16,
            UpdateAlbum = 32,
            DeleteAlbum = 64,
            ChangeOriginal = 128,
            InsertFile = 256,
        }

        public enum IVUploadFileMethod
        {
            PostedFile,
            ActixeXControl,
            SilverlightControl,
            ImportJob,
            Unknown,
        }
        
        #endregion






    }
}
