using System;
using System.Collections;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// A node of a TreeView: an HTML title with an icon, and the child nodes it holds, shown when it is expanded.
	/// </summary>
	public class TreeViewNode : CollectionBase
	{
		string _id;
		string _title;
		TreeViewNodeIcons _icon;
		TreeViewNodeIcons _expandedIcon;
		bool _expanded;

		/// <param name="title">HTML, written as it is</param>
		/// <param name="icon">shown while the node is collapsed</param>
		/// <param name="expandedIcon">shown while the node is expanded</param>
		public TreeViewNode(string id, string title, TreeViewNodeIcons icon, TreeViewNodeIcons expandedIcon, bool expanded)
		{
			_id = id;
			_title = title;
			_icon = icon;
			_expandedIcon = expandedIcon;
			_expanded = expanded;
		}

		public string Id
		{
			get { return _id; }
		}

		public string Title
		{
			get { return _title; }
		}

		public TreeViewNodeIcons Icon
		{
			get { return _icon; }
		}

		public TreeViewNodeIcons ExpandedIcon
		{
			get { return _expandedIcon; }
		}

		public bool Expanded
		{
			get { return _expanded; }
		}

		public TreeViewNode this[int index]
		{
			get { return (TreeViewNode)List[index]; }
		}

		public int Add(TreeViewNode node)
		{
			return List.Add(node);
		}
	}
}
