/*
 * Holds one IPTC key: its ID, its name and a value to search for.
 */
using System;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data
{
	public class IptcKey
	{
		private int _iD;
		private string _name;
		private string _searchValue;

		public int ID
		{
			get {return _iD;}
			set {_iD = value;}
		}	

		public string Name
		{
			get {return _name;}
			set {_name = value;}
		}	

		public string SearchValue
		{
			get {return _searchValue;}
			set {_searchValue = value;}
		}

		public IptcKey()
		{
		}
		/// <summary>
		/// Expects 'id=value': '12=sunset' sets ID from '12' and SearchValue to 'sunset'. Null, or
		/// text without exactly one '=', leaves both unset. Name is never filled here.
		/// </summary>
		public IptcKey(string searchFormFormatedData)
		{
			if(searchFormFormatedData != null)
			{
				string[] arr = searchFormFormatedData.Split('=');
				if(arr.Length == 2)
				{
					_iD = StringUtil.ToInt32(arr[0]);
					_searchValue = arr[1];
				}
			}
		}

		public IptcKey(int id, string name)
		{
			_iD = id;
			_name = name;
		}

	}
}
