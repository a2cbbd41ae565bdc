using System;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// Parses HTML into a tree of elements with HtmlAgilityPack. HtmlDocument.HTML gives the text back exactly as it
	/// was read but for the attribute values that were changed; the two options shape only the tree.
	/// </summary>
	public class HtmlDomainTreeParser : HtmlParser
	{
		bool _removeEmptyElementText;
		bool _fixNestedTags;

		public HtmlDomainTreeParser() : this(false, false)
		{}

		/// <param name="removeEmptyElementText">leave out the text nodes that hold only white space</param>
		/// <param name="fixNestedTags">close elements that may not nest, such as a p inside a p</param>
		public HtmlDomainTreeParser(bool removeEmptyElementText, bool fixNestedTags)
		{
			_removeEmptyElementText = removeEmptyElementText;
			_fixNestedTags = fixNestedTags;
		}

		public override HtmlDocument Parse(string html)
		{
			HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
			if (html == null)
				html = "";
			document.OptionOutputOriginalCase = true;
			document.OptionFixNestedTags = _fixNestedTags;
			document.LoadHtml(html);
			if (_removeEmptyElementText)
				RemoveEmptyText(document.DocumentNode);
			return new HtmlDocument(html, document);
		}

		static void RemoveEmptyText(HtmlAgilityPack.HtmlNode node)
		{
			for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
			{
				HtmlAgilityPack.HtmlNode child = node.ChildNodes[i];
				if (child.NodeType == HtmlAgilityPack.HtmlNodeType.Text && child.InnerText.Trim().Length == 0)
					node.RemoveChild(child);
				else
					RemoveEmptyText(child);
			}
		}
	}
}
