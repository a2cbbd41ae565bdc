/*
 * Represents one recorded earlier version of a data object. It adds a history id and a change date
 * to the shared base fields, and supplies a format string even when none was stored.
 */
using System;
using System.Diagnostics;

namespace ImageStoreNET.Classes.Data
{
    [DebuggerDisplay("{FileName} (id = {ID})")]
    public class DataObjectHistory : DataObjectBase
    {
        private readonly int _historyID;
        private readonly Se.AlteTec.NullableDateTime _dateChanged;

        public int HistoryID
        {
            get { return _historyID; }
        }

        public Se.AlteTec.NullableDateTime DateChanged
        {
            get { return _dateChanged; }
        }

        /// <summary>
        /// Falls back to the original file extension in upper case (e.g. "jpg" becomes "JPG"), or
        /// "" when there is no extension.
        /// </summary>
        public override string Format
        {
            get
            {
                if (string.IsNullOrEmpty(base.Format))
                    return OriginalFileExtension != null ? OriginalFileExtension.ToUpper() : "";

                return base.Format;
            }
        }

        /// <summary>
        /// The base id is the owning data object's id, not the history id.
        /// </summary>
        public DataObjectHistory(int historyId, int dataObjectId, string filename, string originalFilename, Se.AlteTec.NullableDateTime dateChanged, DataObjectFormatInformation formatInfo)
            : base(dataObjectId, filename, originalFilename, formatInfo)
        {
            _historyID = historyId;
            _dateChanged = dateChanged;
        }
    }
}
