using System;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Admin
{
	/// <summary>
	/// Retrieves album tree nodes on demand (when node is to be expanded).
	/// (I would like to rename this class, but the *.aspx file is linked from ImageStore admin!)
	/// Note: This form acts on direct request and renders javascript which will add nodes to
	/// the actual tree (which is browser-side and loaded from the Menu.aspx form).
	/// </summary>
	public class AdminTreeNodeProducer : AdminBaseForm
	{
		#region Private fields/properties
		/// <summary>
		/// int.MinValue means not requested or not a number. The parse is retried on each access
		/// while the value stays int.MinValue and "getNodes" is present.
		/// </summary>
		private int _requestedAlbumID = int.MinValue;
		private Album _requestedAlbum;
		private string _requestingNode;
		private string _scriptCallbackFunction;
		#endregion

		#region Protected properties
		protected System.Web.UI.WebControls.PlaceHolder plhNodeProducer;

		private int RequestedAlbumID
		{
			get
			{
				if (_requestedAlbumID == int.MinValue && Request["getNodes"] != null)
				{
					_requestedAlbumID = StringUtil.ToInt(Request["getNodes"], int.MinValue);
				}
				return _requestedAlbumID;
			}
		}

		protected Album RequestedAlbum
		{
			get
			{
				if (_requestedAlbum == null && RequestedAlbumID > int.MinValue)
				{
					Album lazy = DataFactory.Instance.RootAlbum.GetIndexedAlbum(RequestedAlbumID);
					if (lazy != null)
					{
						// Create a mock client side album, which is much easier/faster
						// to handle. At least child albums.
						_requestedAlbum = new Album(lazy.Name, lazy.Id);
						_requestedAlbum.Left = lazy.Left;
						_requestedAlbum.Rights = (byte)EffectiveAlbumRights.View;
						_requestedAlbum.TranslatedName = lazy.TranslatedName;
						_requestedAlbum.ParentAlbumId = lazy.ParentAlbumId; // Horizontal level: 0

						AlbumList lazyChildAlbums = lazy.ChildAlbums;
						AlbumList localChildAlbums = _requestedAlbum.ChildAlbums;
						foreach (Album child in lazyChildAlbums)
						{
							Album localChild = new Album(child.Name, child.Id);
							localChild.Rights = (byte)EffectiveAlbumRights.View;
							localChild.NrOfCategories = 0;
							localChild.TranslatedName = child.TranslatedName;
							localChild.Left = child.Left;
							localChild.Right = child.Right;
							localChild.ParentAlbumId = child.ParentAlbumId; // Horizontal level: 1
							localChildAlbums.Add(localChild);
						}
						// Children are reordered by translated name, so the order in the loaded
						// album is not kept.
						localChildAlbums.SortByTranslatedName();
					}
				}
				return _requestedAlbum;
			}
		}
		protected string RequestingNode
		{
			get
			{
				if (_requestingNode == null)
				{
                    _requestingNode = Request["requestingNode"];	
				}
				return _requestingNode;
			}
		}
		protected string ScriptCallbackFunction
		{
			get
			{
				if (_scriptCallbackFunction == null)
				{
                    _scriptCallbackFunction = Request["callback"];
					// The callback must be a dotted identifier, e.g. "tree.addNodes". Anything
					// else becomes "", which also stops a re-read, since only null triggers
					// reading. Null remains when the parameter is absent.
					if (_scriptCallbackFunction != null && !IsScriptFunctionName(_scriptCallbackFunction))
					{
						_scriptCallbackFunction = "";
					}
				}
				return _scriptCallbackFunction;
			}
		}

		private static bool IsScriptFunctionName(string name)
		{
			return Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$");
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, EventArgs e)
		{
			// The placeholder renders only when the id parsed and an album with that id exists.
			plhNodeProducer.Visible = (RequestedAlbumID > int.MinValue && RequestedAlbum != null);
		}
	}
}
