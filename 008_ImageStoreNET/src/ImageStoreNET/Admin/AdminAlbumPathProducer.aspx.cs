using System;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Admin
{
	/// <summary>
	/// Fetches all alblums from the selected "top" folder (top ancestor) and down.
	/// The albums are inserted as javascript to update the AlbumPath variable
	/// which is used to decent the tree from the specified select album, since
	/// CK Editor doesn't support album 'paths' (only IDs are submitted).
	/// </summary>
	public class AdminAlbumPathProducer : AdminBaseForm
	{
		#region Private properties
		private int _selectedAlbumID = int.MinValue;
		private string _selectedAlbumPath;
		private string _scriptCallbackFunction;
		#endregion

		#region Protected properties
		/// <summary>
		/// Parsed once per request; int.MinValue marks the value as not yet read.
		/// </summary>
		private int SelectedAlbumID
		{
			get
			{
				if (_selectedAlbumID == int.MinValue)
				{
					_selectedAlbumID = StringUtil.ToInt(Request[PARAMETER_ALBUMID]);
				}
				return _selectedAlbumID;
			}
		}
		protected string SelectedAlbumPath
		{
			get
			{
				// Built once; stays null when the selected ID is zero or negative, so callers must
				// handle null.
				if (_selectedAlbumPath == null &&
					SelectedAlbumID > 0)
				{
					int rootAlbumId = DataFactory.Instance.RootAlbum.Id;	
					
					Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(SelectedAlbumID);
					_selectedAlbumPath = "";
					// Walks up from the selected album, prepending each ID, and stops at the album
					// whose parent is the root, so the root ID is never included. Example: album 7
					// under 4 under root gives "4,7,".
					while (album != null)
					{
						_selectedAlbumPath = album.Id + "," + _selectedAlbumPath;
						if (album.ParentAlbumId == rootAlbumId)
							break;
						else
							album = album.ParentAlbum;
					}

					// Removes the trailing comma left by the prepend, turning "4,7," into "4,7".
					if (_selectedAlbumPath.EndsWith(","))
					{
						_selectedAlbumPath = _selectedAlbumPath.TrimEnd(',');
					}
				}

				return _selectedAlbumPath;
			}
		}
		protected string ScriptCallbackFunction
		{
			get
			{
				if (_scriptCallbackFunction == null)
				{
                    _scriptCallbackFunction = Request["callback"];
					// Only a plain or dotted identifier such as "editor.setPath" is kept; anything
					// else becomes empty. A missing parameter stays null and is re-read on each
					// access.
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


		#region CODE
		private void Page_Load(object sender, EventArgs e)
		{
		}		
		#endregion

	}
}
