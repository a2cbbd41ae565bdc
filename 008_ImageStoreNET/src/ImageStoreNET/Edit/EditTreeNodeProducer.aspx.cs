/*
 * Decides whether to render plhNodeProducer for one album of the tree. The getNodes, callback,
 * requestingNode and archived request values are read once and kept in fields. RequestedAlbum
 * passes the parsed album ID, the current user and the Archived flag to DataFactory.GetTreeAlbum.
 * Page_Load shows the placeholder only when an album ID was parsed and the album was found.
 */
namespace ImageStoreNET.Edit
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Se.AlteTec;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Web.UI;
	using ImageStoreNET.Classes;

	public class EditTreeNodeProducer : EditBaseForm
	{
		protected System.Web.UI.WebControls.PlaceHolder plhNodeProducer;

		/// <summary>
		/// int.MinValue marks both "not yet read" and "no usable ID". ToInt is given int.MinValue
		/// as its second argument, so an ID that cannot be used leaves the sentinel in place, and
		/// the getter reads the request again on the next access.
		/// </summary>
		private int _requestedAlbumID = int.MinValue;
		private string _scriptCallbackFunction;
		private Album _requestedAlbum;
		private string _requestingNode;
		private bool _archived;
		/// <summary>
		/// A separate flag is needed because a bool field cannot mark "not yet read". Without it, a
		/// false result would send every access back to the request.
		/// </summary>
		private bool archivedChecked = false;

		private int RequestedAlbumID
		{
			get
			{
				if(_requestedAlbumID == int.MinValue && Request["getNodes"] != null)
				{
					_requestedAlbumID = Se.AlteTec.StringUtil.ToInt(Request["getNodes"], int.MinValue);
				}
				return _requestedAlbumID;
			}
		}

		protected string ScriptCallbackFunction
		{
			get
			{
				if(_scriptCallbackFunction == null)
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
				if(_requestedAlbum == null && RequestedAlbumID > int.MinValue)
				{
					_requestedAlbum = DataFactory.Instance.GetTreeAlbum(RequestedAlbumID, CurrentUser, true, true, this.Archived);
				}
				return _requestedAlbum;
			}
		}

		protected string RequestingNode
		{
			get
			{
				if(_requestingNode == null)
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
				if(!archivedChecked)
				{
					this.archivedChecked = true;
					// Comparison is case-insensitive through ToLower, so "True" and "TRUE" count.
					// A missing value, an empty value or any other text gives false.
					_archived = Request["archived"] != null && Request["archived"].ToLower().Equals("true");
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
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// RequestedAlbum returns null both for a missing ID and for an album that GetTreeAlbum
			// does not return. In either case the placeholder stays hidden.
			plhNodeProducer.Visible = RequestedAlbumID > int.MinValue && RequestedAlbum != null;
		}
	}
}
