using System;
using System.Collections.Specialized;
using System.Text;

namespace Se.AlteTec.Web.HTMLElements
{
	/// <summary>
	/// The declarations of a CSS style attribute ("width: 100px; height: 50px"), in order; names ignore case.
	/// </summary>
	public class BeldaviaHTMLStyleList : NameValueCollection
	{
		public BeldaviaHTMLStyleList() : base(StringComparer.OrdinalIgnoreCase)
		{}

		public static BeldaviaHTMLStyleList Parse(string style)
		{
			BeldaviaHTMLStyleList list = new BeldaviaHTMLStyleList();
			if (style == null)
				return list;
			foreach (string declaration in style.Split(';'))
			{
				int index = declaration.IndexOf(':');
				if (index < 1)
					continue;
				list[declaration.Substring(0, index).Trim()] = declaration.Substring(index + 1).Trim();
			}
			return list;
		}

		/// <summary>
		/// The value of the property name, or null.
		/// </summary>
		public string GetValueByName(string name)
		{
			return this[name];
		}

		/// <summary>
		/// The declarations as a style attribute value, "name:value;name2:value2".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string name in AllKeys)
			{
				if (sb.Length > 0)
					sb.Append(';');
				sb.Append(name).Append(':').Append(this[name]);
			}
			return sb.ToString();
		}
	}
}
