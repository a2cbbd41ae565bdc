/*
 * Keeps the text a parsed HtmlAgilityPack document came from. HtmlAttribute setters record new
 * values here through SetChangedValue, and HTML splices only those values into the original text.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// A parsed HTML document: its top nodes, and its text with the attribute values that were changed.
	/// </summary>
	public class HtmlDocument
	{
		string _html;
		HtmlNodeCollection _nodes;
		Hashtable _changedValues = new Hashtable();

		internal HtmlDocument(string html, HtmlAgilityPack.HtmlDocument document)
		{
			_html = html;
			_nodes = HtmlNodeCollection.Wrap(document.DocumentNode.ChildNodes, this);
		}

		public HtmlNodeCollection Nodes
		{
			get { return _nodes; }
		}

		/// <summary>
		/// The text that was parsed, where only the changed attribute values differ.
		/// </summary>
		public string HTML
		{
			get
			{
				if (_changedValues.Count == 0)
					return _html;
				// Changes are sorted by where their value starts, so the text can be copied in one
				// pass between them.
				ArrayList attributes = new ArrayList(_changedValues.Keys);
				attributes.Sort(new ValueStartComparer());
				StringBuilder sb = new StringBuilder();
				int position = 0;
				foreach (HtmlAgilityPack.HtmlAttribute attribute in attributes)
				{
					int start = attribute.ValueStartIndex;
					sb.Append(_html, position, start - position);
					// An unquoted value gets quotes added, because the new value may hold spaces.
					bool quoted = start > 0 && (_html[start - 1] == '"' || _html[start - 1] == '\'');
					string value = HttpUtility.HtmlAttributeEncode((string)_changedValues[attribute]);
					sb.Append(quoted ? value : "\"" + value + "\"");
					// Example: for <a href=x> with href set to "y z", the text up to x is copied,
					// then "y z" in quotes, then the rest from just after x.
					position = start + attribute.ValueLength;
				}
				return sb.Append(_html, position, _html.Length - position).ToString();
			}
		}

		internal void SetChangedValue(HtmlAgilityPack.HtmlAttribute attribute, string value)
		{
			// Setting the same attribute again replaces its recorded value, so only the last one
			// is written.
			_changedValues[attribute] = value;
		}

		class ValueStartComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((HtmlAgilityPack.HtmlAttribute)x).ValueStartIndex.CompareTo(((HtmlAgilityPack.HtmlAttribute)y).ValueStartIndex);
			}
		}
	}
}
