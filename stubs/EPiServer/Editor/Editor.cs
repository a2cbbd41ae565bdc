// Stand-in for EPiServer CMS 4.6/5 (not the real product): the HTML editor of edit mode and its tool plug-ins.
// The editor finds the [EditorPlugIn] tools of the loaded assemblies, lets them initialise, asks the validators
// whether each may be shown, and renders a text area for the HTML with a toolbar of the tools.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using EPiServer.Core;
using EPiServer.Editor.Tools;
using EPiServer.PlugIn;

namespace EPiServer.Editor
{
	[Flags]
	public enum ToolUsage
	{
		None = 0,
		Toolbar = 1,
		ContextMenu = 2,
		InsertMenu = 4,
		HtmlArea = 8,
		Rte = 16,
		Link = 32
	}

	/// <summary>
	/// Marks an editor tool (a ToolBase). ServerOnly tools are not shown; they validate the others (IToolValidator).
	/// </summary>
	public class EditorPlugInAttribute : PlugInAttribute
	{
		public ToolUsage Usage { get; set; }

		public string MenuGroup { get; set; }

		public string MenuName { get; set; }

		public string ToolbarName { get; set; }

		public int MenuIndex { get; set; }

		public int ToolbarIndex { get; set; }

		public bool ServerOnly { get; set; }
	}

	/// <summary>
	/// Scripts the editor runs when its menu is rendered.
	/// </summary>
	public class EditorMenu
	{
		private readonly List<string> _scripts = new List<string>();

		public void AddRenderScript(string script, bool first)
		{
			if (first)
			{
				_scripts.Insert(0, script);
			}
			else
			{
				_scripts.Add(script);
			}
		}

		public IList<string> RenderScripts
		{
			get { return _scripts; }
		}
	}

	/// <summary>
	/// The rich text editor of a page property: Value is the HTML, posted back under the editor's UniqueID.
	/// </summary>
	public class HtmlEditor : Control, IPostBackDataHandler
	{
		private PageData _currentPage;
		private string _value;
		private readonly EditorMenu _menu = new EditorMenu();
		private readonly Dictionary<string, string> _scripts = new Dictionary<string, string>();
		private readonly List<ToolBase> _tools = new List<ToolBase>();
		private bool _toolsCreated;

		public PageData CurrentPage
		{
			get
			{
				if (_currentPage == null && Page is PageBase)
				{
					_currentPage = ((PageBase)Page).CurrentPage;
				}
				return _currentPage;
			}
			set { _currentPage = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public EditorMenu Menu
		{
			get { return _menu; }
		}

		public IList<ToolBase> Tools
		{
			get { return _tools; }
		}

		/// <summary>
		/// A script element: with isUrl, one that loads the script at that address; else one holding the code.
		/// </summary>
		public string GetScriptTag(string script)
		{
			return GetScriptTag(script, true);
		}

		public string GetScriptTag(string script, bool isUrl)
		{
			if (isUrl)
			{
				return "<script type=\"text/javascript\" src=\"" + HttpUtility.HtmlAttributeEncode(script) + "\"></script>";
			}
			return "<script type=\"text/javascript\">" + script + "</script>";
		}

		/// <summary>
		/// Code rendered once (per key) with the editor.
		/// </summary>
		public void RegisterJavascriptCode(string key, string code)
		{
			_scripts[key] = code;
		}

		/// <summary>
		/// The address of the file manager dialog of edit mode, for the page, its parent and a folder.
		/// </summary>
		public static string GetFileManagerBrowserUrl(PageReference page, PageReference parent, int folderId)
		{
			return Global.EPConfig.EditUrl + "FileManagerBrowser.aspx?id=" + page + "&parent=" + parent + "&folderId=" + folderId;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Page != null)
			{
				Page.RegisterRequiresPostBack(this);
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			CreateTools();
		}

		/// <summary>
		/// Makes the tools: the [EditorPlugIn] tool classes found, initialised, that every validator accepts.
		/// </summary>
		public void CreateTools()
		{
			if (_toolsCreated)
			{
				return;
			}
			_toolsCreated = true;
			List<ToolBase> tools = new List<ToolBase>();
			List<IToolValidator> validators = new List<IToolValidator>();
			List<int> order = new List<int>();
			foreach (PlugInDescriptor plugIn in PlugInLocator.Search(typeof(EditorPlugInAttribute)))
			{
				EditorPlugInAttribute attribute = (EditorPlugInAttribute)plugIn.Attribute;
				if (!typeof(Control).IsAssignableFrom(plugIn.PlugInType) || plugIn.PlugInType.IsAbstract)
				{
					continue;
				}
				object instance = Activator.CreateInstance(plugIn.PlugInType, true);
				if (attribute.ServerOnly)
				{
					IToolValidator validator = instance as IToolValidator;
					if (validator != null)
					{
						validators.Add(validator);
					}
					continue;
				}
				ToolBase tool = instance as ToolBase;
				if (tool == null)
				{
					continue;
				}
				tool.ID = "tool" + tools.Count;
				Controls.Add(tool);
				IInitializableTool initializable = tool as IInitializableTool;
				if (initializable != null)
				{
					initializable.Initialize(this);
				}
				IConfigurableTool configurable = tool as IConfigurableTool;
				if (configurable != null && !configurable.Available(this))
				{
					Controls.Remove(tool);
					continue;
				}
				int index = 0;
				while (index < order.Count && order[index] <= attribute.ToolbarIndex)
				{
					index++;
				}
				tools.Insert(index, tool);
				order.Insert(index, attribute.ToolbarIndex);
			}
			foreach (ToolBase tool in tools)
			{
				bool accepted = tool.IsInitialized;
				foreach (IToolValidator validator in validators)
				{
					accepted &= validator.ValidateToolCreation(this, tool);
				}
				if (accepted)
				{
					_tools.Add(tool);
				}
				else
				{
					Controls.Remove(tool);
				}
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			List<string> keys = new List<string>();
			StringBuilder menu = new StringBuilder();
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Class, "EPEdit-htmlEditor");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			foreach (ToolBase tool in _tools)
			{
				if (tool.ClientScriptKey != null && tool.ClientScriptBlock != null && !keys.Contains(tool.ClientScriptKey))
				{
					keys.Add(tool.ClientScriptKey);
					writer.Write(tool.ClientScriptBlock);
				}
				tool.RenderControl(writer);
			}
			writer.RenderEndTag();
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_html");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Rows, "15");
			writer.AddAttribute(HtmlTextWriterAttribute.Cols, "80");
			writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
			writer.WriteEncodedText(_value ?? "");
			writer.RenderEndTag();
			foreach (string code in _scripts.Values)
			{
				menu.Append(code).Append("\n");
			}
			foreach (string script in _menu.RenderScripts)
			{
				menu.Append(script).Append("\n");
			}
			if (menu.Length > 0)
			{
				writer.Write(GetScriptTag(menu.ToString(), false));
			}
			writer.RenderEndTag();
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null || posted == _value)
			{
				return false;
			}
			_value = posted;
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}
	}
}

namespace EPiServer.UI.Edit.HtmlEditing
{
	using EPiServer.Editor;

	public static class HtmlEditorExtensions
	{
		/// <summary>
		/// GetScriptTag of the editor that the control is.
		/// </summary>
		public static string GetScriptTag(this Control editor, string script, bool isUrl)
		{
			return ((HtmlEditor)editor).GetScriptTag(script, isUrl);
		}
	}
}

namespace EPiServer.Editor.Tools
{
	public enum AvailabilityOptions
	{
		Always,
		DisplayInGroupsMode
	}

	/// <summary>
	/// A tool gets the editor before it is shown.
	/// </summary>
	public interface IInitializableTool
	{
		void Initialize(HtmlEditor editor);
	}

	/// <summary>
	/// A tool that can tell it is not available in an editor.
	/// </summary>
	public interface IConfigurableTool
	{
		bool Available(HtmlEditor editor);
	}

	/// <summary>
	/// A server-only plug-in that decides whether each tool is shown.
	/// </summary>
	public interface IToolValidator
	{
		bool ValidateToolCreation(HtmlEditor editor, ToolBase tool);
	}

	/// <summary>
	/// A button of the editor's toolbar: its icon (IconBase + "_off"/"_over" + "." + IconType in the editor's
	/// image folder), label, and the script run on click.
	/// </summary>
	public class ToolBase : Control
	{
		private string _clientSideOnClick;
		private string _iconBase;
		private string _iconType = "gif";
		private string _label;
		private AvailabilityOptions _availability = AvailabilityOptions.Always;
		private bool _isInitialized = true;

		public string ClientScriptKey { get; set; }

		public string ClientScriptBlock { get; set; }

		public string ClientSideOnClick
		{
			get { return _clientSideOnClick; }
			set { _clientSideOnClick = value; }
		}

		public string ClientSideEnabled { get; set; }

		public string IconBase
		{
			get { return _iconBase; }
			set { _iconBase = value; }
		}

		public string IconType
		{
			get { return _iconType; }
			set { _iconType = value; }
		}

		public string Label
		{
			get { return _label; }
			set { _label = value; }
		}

		public string MenuLabel { get; set; }

		public AvailabilityOptions Availability
		{
			get { return _availability; }
			set { _availability = value; }
		}

		/// <summary>
		/// False keeps the tool out of the editor.
		/// </summary>
		public bool IsInitialized
		{
			get { return _isInitialized; }
			set { _isInitialized = value; }
		}

		/// <summary>
		/// The folder of the tool icons: setting EPsEditorIconPath, else util/images/editor/ in the site.
		/// </summary>
		protected virtual string IconPath
		{
			get { return ApplicationConfiguration.EnsureSlash(ApplicationConfiguration.Setting("EPsEditorIconPath", Global.EPConfig.RootDir + "util/images/editor")); }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string icon = IconPath + (_iconBase ?? ID);
			RenderTool(writer, _label, ClientID, _clientSideOnClick, icon + "_off." + _iconType, icon + "_over." + _iconType, 22, 22);
		}

		protected virtual void RenderTool(HtmlTextWriter output, string label, string clientID, string clientSideOnClick, string iconOff, string iconOver, int width, int height)
		{
			output.AddAttribute(HtmlTextWriterAttribute.Id, clientID);
			output.AddAttribute(HtmlTextWriterAttribute.Src, iconOff);
			output.AddAttribute(HtmlTextWriterAttribute.Alt, label ?? "");
			output.AddAttribute(HtmlTextWriterAttribute.Title, label ?? "");
			output.AddAttribute(HtmlTextWriterAttribute.Width, width.ToString());
			output.AddAttribute(HtmlTextWriterAttribute.Height, height.ToString());
			output.AddAttribute("onmouseover", "this.src='" + iconOver + "'");
			output.AddAttribute("onmouseout", "this.src='" + iconOff + "'");
			if (clientSideOnClick != null)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Onclick, clientSideOnClick);
			}
			output.RenderBeginTag(HtmlTextWriterTag.Img);
			output.RenderEndTag();
		}
	}
}
