using System;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// A node of a parsed document: text, a comment, or (as HtmlElement) an element.
	/// </summary>
	public class HtmlNode
	{
		HtmlAgilityPack.HtmlNode _node;
		HtmlDocument _document;

		internal HtmlNode(HtmlAgilityPack.HtmlNode node, HtmlDocument document)
		{
			_node = node;
			_document = document;
		}

		internal HtmlAgilityPack.HtmlNode Node
		{
			get { return _node; }
		}

		internal HtmlDocument Document
		{
			get { return _document; }
		}

		/// <summary>
		/// The HTML of the node and what it holds.
		/// </summary>
		public override string ToString()
		{
			return _node.OuterHtml;
		}

		internal static HtmlNode Wrap(HtmlAgilityPack.HtmlNode node, HtmlDocument document)
		{
			if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
				return new HtmlElement(node, document);
			return new HtmlNode(node, document);
		}
	}
}
