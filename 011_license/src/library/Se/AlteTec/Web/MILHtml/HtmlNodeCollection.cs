using System;
using System.Collections;

namespace Se.AlteTec.Web.MILHtml
{
	/// <summary>
	/// A list of nodes.
	/// </summary>
	public class HtmlNodeCollection : CollectionBase
	{
		public HtmlNode this[int index]
		{
			get { return (HtmlNode)List[index]; }
		}

		public int Add(HtmlNode node)
		{
			return List.Add(node);
		}

		public void Add(HtmlNodeCollection nodes)
		{
			foreach (HtmlNode node in nodes)
				List.Add(node);
		}

		/// <summary>
		/// The elements named name (ignoring case) among these nodes and all their descendants, in document order.
		/// </summary>
		public HtmlNodeCollection FindByName(string name)
		{
			return FindByName(name, true);
		}

		/// <summary>
		/// The elements named name (ignoring case) among these nodes, and among their descendants if searchChildren is set.
		/// </summary>
		public HtmlNodeCollection FindByName(string name, bool searchChildren)
		{
			HtmlNodeCollection found = new HtmlNodeCollection();
			FindByName(name, searchChildren, found);
			return found;
		}

		void FindByName(string name, bool searchChildren, HtmlNodeCollection found)
		{
			foreach (HtmlNode node in List)
			{
				HtmlElement element = node as HtmlElement;
				if (element == null)
					continue;
				if (string.Compare(element.Name, name, true) == 0)
					found.Add(element);
				if (searchChildren)
					element.Nodes.FindByName(name, true, found);
			}
		}

		internal static HtmlNodeCollection Wrap(HtmlAgilityPack.HtmlNodeCollection nodes, HtmlDocument document)
		{
			HtmlNodeCollection collection = new HtmlNodeCollection();
			foreach (HtmlAgilityPack.HtmlNode node in nodes)
				collection.Add(HtmlNode.Wrap(node, document));
			return collection;
		}
	}
}
