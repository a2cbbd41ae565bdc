/*
 * Holds an id, a name and a media definition string. The constructor sets all three at once, and
 * plain get/set properties can change each of them afterwards. No value is validated or
 * transformed.
 */
namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ComplexMediaDefinition.
	/// </summary>
	public class ComplexMediaDefinition
	{
		private int _iD;
		private string _name;
		private string _mediaDefinition;

		public int ID
		{
			get
			{
				return _iD;
			}
			set
			{
				_iD = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string MediaDefinition
		{
			get
			{
				return _mediaDefinition;
			}
			set
			{
				_mediaDefinition = value;
			}
		}

		public ComplexMediaDefinition(int id, string name, string mediaDefinition)
		{
			_iD = id;
			_name = name;
			_mediaDefinition = mediaDefinition;
		}
	}
}
