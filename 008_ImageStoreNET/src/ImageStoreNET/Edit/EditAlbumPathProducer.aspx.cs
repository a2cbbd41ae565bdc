/*
 * Exposes, through protected properties, a comma-separated chain of album ids leading down to the
 * album given in the album-id parameter, plus the raw callback request value. Page_Load does
 * nothing; each property computes its value on first read and caches it.
 */
using System;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Summary description for EditAlbumPathProducer.
	/// </summary>
	public class EditAlbumPathProducer : ImageStoreNET.Edit.EditBaseForm
	{
		private int _selectedAlbumID = int.MinValue;
		private string _selectedAlbumPath = null;
		
		/// <summary>
		/// int.MinValue marks the parameter as not yet read, so any parsed value, including 0, is
		/// cached.
		/// </summary>
		private int SelectedAlbumID
		{
			get
			{
				if( _selectedAlbumID == int.MinValue )
				{
					_selectedAlbumID = StringUtil.ToInt( Request[ PARAMETER_ALBUMID ] );
				}
				return _selectedAlbumID;
			}
		}
		
		/// <summary>
		/// Walks parent links upward from the selected album, prepending each id, and stops at the
		/// album whose parent is the root, so the root id never appears. For root 1, child 4 and
		/// grandchild 9 with 9 selected: "9," then "4,9,", which is trimmed to "4,9". The result is
		/// null for ids that are not positive, and empty when GetIndexedAlbum finds no album.
		/// </summary>
		protected string SelectedAlbumPath
		{
			get
			{
                if (_selectedAlbumPath == null && SelectedAlbumID > 0)
                {
                    int rootFolderID = DataFactory.Instance.RootAlbum.Id;
                    Album selectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(SelectedAlbumID);
                    _selectedAlbumPath = "";

                    while (selectedAlbum != null)
                    {
                        _selectedAlbumPath = selectedAlbum.Id + "," + _selectedAlbumPath;
                        if (selectedAlbum.ParentAlbumId == rootFolderID)
                        {
                            break;
                        }
                        selectedAlbum = selectedAlbum.ParentAlbum;
                    }
                    
                    if (_selectedAlbumPath.EndsWith(","))
                    {
                        _selectedAlbumPath = _selectedAlbumPath.TrimEnd(',');
                    }
                }
			
				return _selectedAlbumPath;
			}
		}
		
		private string _scriptCallbackFunction = null;
		/// <summary>
		/// Raw callback request value. When it is absent the value stays null and is read again on
		/// each access.
		/// </summary>
		protected string ScriptCallbackFunction
		{
			get
			{
				if( _scriptCallbackFunction == null )
				{
					_scriptCallbackFunction = Request[ "callback" ];
				}
				return _scriptCallbackFunction;
			}
		}
		

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
