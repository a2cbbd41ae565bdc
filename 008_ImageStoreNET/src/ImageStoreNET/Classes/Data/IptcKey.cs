/*
 * Holds an IPTC key: its id, name and a value to search for.
 */
namespace ImageStoreNET.Classes.Data
{
	public class IptcKey
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string SearchValue { get; set; }

		public IptcKey()
		{
		}

		/// <summary>
		/// Expects exactly "id=value", so "5=foo" sets ID 5 and SearchValue "foo". Any other shape
		/// leaves both unset, and Name is never set here.
		/// </summary>
		public IptcKey(string searchFormFormatedData)
		{
			if (searchFormFormatedData != null)
			{
				string[] lRows = searchFormFormatedData.Split('=');
				if (lRows.Length == 2)
				{
					ID = Se.AlteTec.StringUtil.ToInt32(lRows[0]);
					SearchValue = lRows[1];
				}
			}
		}

		public IptcKey(int id, string name)
		{
			ID = id;
			Name = name;
		}
	}
}
