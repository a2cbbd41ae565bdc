/*
 * Renders a TreeViewNode tree as nested ul/li lists inside a div. OnPreRender includes the shared
 * client script, and RenderContents then walks the tree through the recursive RenderNode. Each
 * image of a node that has children carries the URLs of both of its icons, so the client toggle
 * can switch between them.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Se.AlteTec.Web.JScript;

namespace Se.AlteTec.Web.UI
{
	/// <summary>
	/// Shows a tree of TreeViewNodes as nested lists; clicking a node's icon expands or collapses it (Functions.js).
	/// </summary>
	public class TreeView : WebControl
	{
		TreeViewNode _rootNode;
		bool _showRootNode = true;

		public TreeView() : base(HtmlTextWriterTag.Div)
		{}

		public TreeViewNode RootNode
		{
			get { return _rootNode; }
			set { _rootNode = value; }
		}

		/// <summary>
		/// If not set, the children of the root node are shown at the top.
		/// </summary>
		public bool ShowRootNode
		{
			get { return _showRootNode; }
			set { _showRootNode = value; }
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			JScriptUtil.RegisterClientScriptIncludeBlock(typeof(Functions), Page);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			// With no root node the div is rendered empty.
			if (_rootNode == null)
				return;
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			if (_showRootNode)
				RenderNode(writer, _rootNode);
			else
			{
				foreach (TreeViewNode node in _rootNode)
					RenderNode(writer, node);
			}
			writer.RenderEndTag();
		}

		void RenderNode(HtmlTextWriter writer, TreeViewNode node)
		{
			bool hasChildren = node.Count > 0;
			// For example, ClientID "tree1" and node Id "a" give the li id "tree1_a", so the ids
			// are unique on the page only if node Ids are unique in the tree.
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_" + node.Id);
			writer.RenderBeginTag(HtmlTextWriterTag.Li);
			// The expanded icon is used only for a node that is expanded and has children; a leaf
			// marked expanded still shows Icon.
			TreeViewNodeIcons icon = node.Expanded && hasChildren ? node.ExpandedIcon : node.Icon;
			if (icon != TreeViewNodeIcons.None)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Src, GetIconSource(icon));
				writer.AddAttribute(HtmlTextWriterAttribute.Alt, "");
				// Only nodes with children get both icon URLs and the click handler; a leaf's icon
				// is a plain image.
				if (hasChildren)
				{
					writer.AddAttribute("icon", GetIconSource(node.Icon));
					writer.AddAttribute("expandedIcon", GetIconSource(node.ExpandedIcon));
					writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "treeViewToggle(this)");
				}
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			}
			writer.Write(node.Title);
			if (hasChildren)
			{
				// Children are always rendered, and a collapsed node only hides its list with
				// display:none, so the client can show it without a postback.
				if (!node.Expanded)
					writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
				writer.RenderBeginTag(HtmlTextWriterTag.Ul);
				foreach (TreeViewNode child in node)
					RenderNode(writer, child);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}

		static string GetIconSource(TreeViewNodeIcons icon)
		{
			// For example, FolderOpen becomes "folderopen.gif" in the image folder of TreeView.
			return JScriptUtil.GetImageSource(typeof(TreeView), icon.ToString().ToLower() + ".gif");
		}
	}
}
