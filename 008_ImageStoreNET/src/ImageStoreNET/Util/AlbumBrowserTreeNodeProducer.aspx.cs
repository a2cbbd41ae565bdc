/*
 * Page that produces album tree nodes for an album browser. It reads the getNodes album id,
 * callback, requestingNode and archived request values lazily and caches them. RequestedAlbum
 * loads the album through GetTreeAlbum for the current user with the archived flag. Page_Load
 * shows plhNodeProducer only when the id is valid and the album was found.
 */
using System;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Edit;

namespace ImageStoreNET.Util
{
	public class AlbumBrowserTreeNodeProducer : EditBaseForm
	{
		protected System.Web.UI.WebControls.PlaceHolder plhNodeProducer;

		/// <summary>
		/// int.MinValue means "no valid id". A missing or unparsable getNodes leaves it at that
		/// value, so the getter reads the request again on each access.
		/// </summary>
		private int _requestedAlbumID = int.MinValue;
		private string _scriptCallbackFunction;
		private Album _requestedAlbum;
		private string _requestingNode;
		private bool _archived;
		/// <summary>
		/// A separate flag is needed because a bool has no unset value of its own.
		/// </summary>
		private bool archivedChecked = false;

		private int RequestedAlbumID
		{
			get
			{
				if (_requestedAlbumID == int.MinValue)
				{
					if (Request["getNodes"] != null)
					{
						_requestedAlbumID = StringUtil.ToInt(Request["getNodes"], int.MinValue);
					}
				}
				return _requestedAlbumID;
			}
		}

		protected string ScriptCallbackFunction
		{
			get
			{
				if (_scriptCallbackFunction == null)
				{
					_scriptCallbackFunction = Request["callback"];
				}
				return _scriptCallbackFunction;
			}
		}

		protected Album RequestedAlbum
		{
			get
			{
				if (_requestedAlbum == null && RequestedAlbumID > int.MinValue)
				{
					_requestedAlbum = DataFactory.Instance.GetTreeAlbum(RequestedAlbumID, CurrentUser, true, true, Archived);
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


		protected bool Archived
		{
			get
			{
				if (!archivedChecked)
				{
					archivedChecked = true;
					// Only "true" in any casing counts; "1" or "yes" give false.
					_archived = (Request["archived"] != null) && (Request["archived"].ToLower().Equals("true"));
				}
				return _archived;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			// Short-circuiting means the album is only looked up when the id is valid.
			plhNodeProducer.Visible = RequestedAlbumID > int.MinValue && RequestedAlbum != null;
		}
	}
}
