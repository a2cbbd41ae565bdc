using System;
using System.Collections;
using Se.AlteTec.Data;

namespace Se.AlteTec.Collections
{
	/// <summary>
	/// A named object, e.g. an item of a combo box that shows the name and holds the object.
	/// </summary>
	public class NameObjectItem
	{
		private string _name;
		private object _value;

		public NameObjectItem(string name, object value)
		{
			_name = name;
			_value = value;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Wraps each object of the array in a NameObjectItem named by the object's member (e.g. "Name").
		/// </summary>
		public static ArrayList CreateArrayList(Array objects, string memberName)
		{
			ArrayList items = new ArrayList();
			if (objects != null)
			{
				foreach (object o in objects)
				{
					items.Add(new NameObjectItem(Convert.ToString(BindEvaluator.GetValue(memberName, o)), o));
				}
			}
			return items;
		}
	}
}
