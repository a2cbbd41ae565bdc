/*
 * Holds one converted image record: the data object and conversion format it belongs to and its
 * Path, all set by the constructor and left writable.
 */
namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Contains converted images
	/// </summary>
	public class ConvertedDataObject
	{
		#region "Properties"

		public int DataObjectId
		{
			get{ return _dataObjectId; }
			set{ _dataObjectId = value; }
		}

		public int ConversionFormatId
		{
			get{ return _conversionFormatId; }
			set{_conversionFormatId = value; }
		}

		public string Path
		{
			get{ return _path; }
			set{ _path = value; }
		}
		#endregion
		#region "Member variables"

		private int _dataObjectId = 0;
		private int _conversionFormatId = 0;
		private string _path = null;
		#endregion

		public ConvertedDataObject(int dataObjectId, int conversionFormatId, string path)
		{
			_dataObjectId = dataObjectId;
			_conversionFormatId = conversionFormatId;
			_path = path;
		}
	}
}
