using System;
using System.Web;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// An attribute of an element; setting its value changes the document.
	/// </summary>
	public class HtmlAttribute
	{
		HtmlAgilityPack.HtmlAttribute _attribute;
		HtmlDocument _document;

		internal HtmlAttribute(HtmlAgilityPack.HtmlAttribute attribute, HtmlDocument document)
		{
			_attribute = attribute;
			_document = document;
		}

		/// <summary>
		/// The value with character references decoded (a&amp;amp;b is a&amp;b); it is encoded again when set.
		/// </summary>
		public string Value
		{
			get { return HtmlAgilityPack.HtmlEntity.DeEntitize(_attribute.Value); }
			set
			{
				string text = value == null ? "" : value;
				_attribute.Value = HttpUtility.HtmlAttributeEncode(text);
				_document.SetChangedValue(_attribute, text);
			}
		}
	}
}
