using System;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// An element of a parsed document, with its attributes and child nodes.
	/// </summary>
	public class HtmlElement : HtmlNode
	{
		HtmlAttributeCollection _attributes;
		HtmlNodeCollection _nodes;

		internal HtmlElement(HtmlAgilityPack.HtmlNode node, HtmlDocument document) : base(node, document)
		{
			_attributes = new HtmlAttributeCollection(node, document);
		}

		/// <summary>
		/// The tag name in lower case.
		/// </summary>
		public string Name
		{
			get { return Node.Name; }
		}

		public HtmlAttributeCollection Attributes
		{
			get { return _attributes; }
		}

		public HtmlNodeCollection Nodes
		{
			get
			{
				if (_nodes == null)
					_nodes = HtmlNodeCollection.Wrap(Node.ChildNodes, Document);
				return _nodes;
			}
		}
	}
}
