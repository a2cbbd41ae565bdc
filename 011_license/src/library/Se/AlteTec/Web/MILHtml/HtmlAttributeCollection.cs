using System;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// The attributes of an element.
	/// </summary>
	public class HtmlAttributeCollection
	{
		HtmlAgilityPack.HtmlNode _node;
		HtmlDocument _document;

		internal HtmlAttributeCollection(HtmlAgilityPack.HtmlNode node, HtmlDocument document)
		{
			_node = node;
			_document = document;
		}

		/// <summary>
		/// The attribute named name (ignoring case), or null.
		/// </summary>
		public HtmlAttribute this[string name]
		{
			get
			{
				HtmlAgilityPack.HtmlAttribute attribute = _node.Attributes[name.ToLower()];
				return attribute == null ? null : new HtmlAttribute(attribute, _document);
			}
		}
	}
}
