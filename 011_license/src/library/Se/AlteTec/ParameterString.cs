using System;
using System.Collections.Specialized;

namespace Se.AlteTec
{
	/// <summary>
	/// Named parameters read from a string such as "imagepath=~/mask.gif;scope=ImageList;opacity=50".
	/// Pairs are separated by ';' (or ','), names are matched without regard to case.
	/// </summary>
	public class ParameterString
	{
		NameValueCollection _parameters = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

		public ParameterString(string text)
		{
			if (text == null)
				return;
			foreach (string pair in text.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = pair.IndexOf('=');
				if (index < 0)
					continue;
				string name = pair.Substring(0, index).Trim();
				if (name.Length > 0)
					_parameters[name] = pair.Substring(index + 1).Trim();
			}
		}

		/// <summary>
		/// The value of a parameter, null if it is not there.
		/// </summary>
		public string this[string name]
		{
			get { return _parameters[name]; }
		}

		/// <summary>
		/// The value of a parameter, or defaultValue if it is not there or empty.
		/// </summary>
		public string this[string name, string defaultValue]
		{
			get
			{
				string value = _parameters[name];
				return value == null || value.Length == 0 ? defaultValue : value;
			}
		}
	}
}
