/*
 * Writes an HTML start tag as text from a tag name and attributes kept in the order they were
 * added, folding the Style declarations into the style attribute. Subclasses add attributes after
 * style through AppendExtraAttributes, and ToControl wraps the tag in a LiteralControl.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Se.AlteTec.Web.HTMLElements
{
	/// <summary>
	/// An HTML element written as text: its attributes in the order they were added, then its Style.
	/// </summary>
	public abstract class HTMLElement
	{
		string _tagName;
		NameValueCollection _attributes = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
		BeldaviaHTMLStyleList _style = new BeldaviaHTMLStyleList();

		protected HTMLElement(string tagName)
		{
			_tagName = tagName;
		}

		public NameValueCollection Attributes
		{
			get { return _attributes; }
		}

		public BeldaviaHTMLStyleList Style
		{
			get { return _style; }
		}

		/// <summary>
		/// The start tag, e.g. &lt;img src="a.gif" alt=""&gt;, with the values HTML encoded.
		/// </summary>
		public virtual string Tag
		{
			get
			{
				StringBuilder sb = new StringBuilder("<").Append(_tagName);
				// A style attribute is held back and written after the other attributes, so Style
				// can be appended to it.
				string style = _attributes["style"];
				foreach (string name in _attributes.AllKeys)
				{
					if (string.Compare(name, "style", true) != 0)
						AppendAttribute(sb, name, _attributes[name]);
				}
				// Example: Attributes["style"] "color:red;" and a Style holding width 1px give
				// "color:red;width:1px".
				if (_style.Count > 0)
					style = (style == null || style.Length == 0 ? "" : style.TrimEnd(';') + ";") + _style.ToString();
				// When neither is set, no style attribute is written; an empty style set through
				// Attributes is still written as style="".
				if (style != null)
					AppendAttribute(sb, "style", style);
				AppendExtraAttributes(sb);
				return sb.Append('>').ToString();
			}
		}

		protected virtual void AppendExtraAttributes(StringBuilder sb)
		{}

		protected static void AppendAttribute(StringBuilder sb, string name, string value)
		{
			sb.Append(' ').Append(name).Append("=\"").Append(HttpUtility.HtmlAttributeEncode(value)).Append('"');
		}

		public Control ToControl()
		{
			return new LiteralControl(Tag);
		}

		public override string ToString()
		{
			return Tag;
		}
	}
}
