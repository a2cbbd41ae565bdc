/*
 * Represents one earlier version of a stored file, carrying its history id and change date along
 * with the base file data. When no format was recorded, it reports the original file extension in
 * upper case.
 */
using System;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class DataObjectHistory : DataObjectBase
	{
		private int _historyID;
		private NullableDateTime _dateChanged;

		public int HistoryID
		{
			get{ return _historyID; }
		}

		public NullableDateTime DateChanged
		{
			get{ return _dateChanged; }
		}

		public override string Format
		{
			get
			{
				if(base.Format == null || base.Format.Length == 0)
				{
					// Example: an empty base format with extension "jpg" yields "JPG"; a null
					// extension yields an empty string.
					if(OriginalFileExtension != null)
						return OriginalFileExtension.ToUpper();
					else
						return "";
				}
				else
				{
					return base.Format;
				}
			}
		}


		public DataObjectHistory(
			int historyId,
			int dataObjectId, 
			string filename, 
			string originalFilename, 
			string formatInfo,
			NullableDateTime dateChanged)
			: base(dataObjectId, filename, originalFilename, formatInfo)
		{
			_historyID = historyId;
			_dateChanged = dateChanged;
		}
	}
}
