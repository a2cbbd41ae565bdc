/*
 * A mutable record linking a data object id and a conversion format id to a path, plus a Changed
 * flag that callers set and read; nothing here sets it automatically.
 */
namespace ImageStoreNET.Classes.Data
{
	public class ConvertedDataObject
	{
		/// <summary>
		/// The short form passes false for changed.
		/// </summary>
		public ConvertedDataObject(int dataObjectId, int conversionFormatId, string path): this(dataObjectId, conversionFormatId, path, false){}

		public ConvertedDataObject(int dataObjectId, int conversionFormatId, string path, bool changed)
		{
			_dataObjectId = dataObjectId;
			_conversionFormatId = conversionFormatId;
			_path = path;
			_changed = changed;
		}


		public int DataObjectId
		{
			get{return _dataObjectId;}
			set{_dataObjectId = value;}
		}

		public int ConversionFormatId
		{
			get{return _conversionFormatId;}
			set{_conversionFormatId = value;}
		}

		public string Path
		{
			get{return _path;}
			set{_path = value;}
		}

		public bool Changed
		{
			get{return _changed;}
			set{_changed = value;}
		}

		private int _dataObjectId;
		private int _conversionFormatId;
		private string _path;
		private bool _changed;
	}
}
