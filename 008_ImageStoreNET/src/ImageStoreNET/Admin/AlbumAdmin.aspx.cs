/*
 * Builds the tab strip for album administration and chooses which page the embedded frame loads.
 * The selected tab comes from the command, a "view" query parameter or a value kept in session,
 * and is cached for the request. The current query string is re-emitted without "view", so that
 * tab links and the frame source keep every other parameter. Page_Load shows the tab table only
 * for an album id or a new-album command, then DrawTabs builds the cells.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Se.AlteTec;

namespace ImageStoreNET.Admin
{
	public class AlbumAdmin : AdminBaseForm
	{
		#region Constants
		private const string PARAMETER_ALBUM_VIEW = "view";
		private const string SESSION_TAB_KEY = "SESSION_ALBUM_TAB_KEY";
		#endregion

		#region Private properties
		private string _command;
		private string _queryStringNoView;
		private string _iFrameSource;
		/// <summary>
		/// The array position is the tab index: 0 maps to Albums.aspx and 1 to
		/// RightsAndSettings.aspx in IFrameSource. Each entry is also the last part of a
		/// translation key.
		/// </summary>
		private string[] tabs = new string[]
		{
			"AlbumsLink", 
			"SecurityLink" 		
		};
		/// <summary>
		/// -1 means not yet resolved. If resolution ends at -1, it is not cached and the getter
		/// resolves again on the next read.
		/// </summary>
		private int _currentTab = -1;

		private string Command
		{
			get
			{
				if (_command == null)
				{
					_command = Request[PARAMETER_COMMAND];
					if(_command == null)
					{
						_command = "";
					}
				}
				return _command;
			}
		}
		
		private int CurrentTab
		{
			get
			{
				// Order of precedence: a new command forces tab 0; an explicit view parameter
				// comes next; with no session value, a nonzero album id picks tab 0; a stored -1
				// becomes tab 0. Whatever was chosen is then written to session and read back, so
				// view=1 stores 1 and returns 1.
				if (_currentTab == -1)
				{
					if (Command.Equals(COMMAND_NEW))
					{
						_currentTab = 0;
						Session[SESSION_TAB_KEY] = _currentTab;
					}
					else if (Request[PARAMETER_ALBUM_VIEW] != null)
					{
						_currentTab = StringUtil.ToInt32(Request[PARAMETER_ALBUM_VIEW], -1);
						Session[SESSION_TAB_KEY] = _currentTab;
					}
					else if (Session[SESSION_TAB_KEY] == null)
					{
						if(_currentTab == -1 && AlbumId != 0)
						{
							_currentTab = 0;
						}
						if(_currentTab == -1 && Command.Equals(COMMAND_NEW))
						{
							_currentTab = 0;
						}
						Session[SESSION_TAB_KEY] = _currentTab;
						if (Session[SESSION_TAB_KEY] == null)
						{
							Session[SESSION_TAB_KEY] = -1;
						}
					}
					else if(_currentTab == -1 &&
						Session[SESSION_TAB_KEY] != null &&
						StringUtil.ToInt32(Session[SESSION_TAB_KEY], -1) == -1)
					{
						_currentTab = 0;
						Session[SESSION_TAB_KEY] = _currentTab;
					}

					// A negative album id overrides every earlier choice and forces tab 1.
					if(AlbumId < 0)
					{
						Session[SESSION_TAB_KEY] = 1;
					}

					// The default of 0 applies when the session value is missing or not numeric.
					_currentTab = StringUtil.ToInt32(Session[SESSION_TAB_KEY], 0);
				}
				return _currentTab;
			}
		}
		private string QueryStringNoView
		{
			get
			{
				if (_queryStringNoView == null)
				{
					_queryStringNoView = "";
					string[] queryKeys = Request.QueryString.AllKeys;
					foreach (string q in queryKeys)
					{
						// Keys are compared lower-cased, so "View" is dropped too. Each value of a
						// repeated key becomes its own pair. The trailing "&" lets callers append
						// one more parameter directly, as DrawTabs does with view.
						if (q != null && !q.ToLower().Equals(PARAMETER_ALBUM_VIEW))
						{
							string[] qValues = Request.QueryString.GetValues(q);
							foreach (string v in qValues)
							{
								_queryStringNoView += HttpUtility.UrlEncode(q) + "=" + HttpUtility.UrlEncode(v) + "&";
							}
						}
					}
				}
				return _queryStringNoView;
			}
		}
		#endregion

		#region Protected properties
		protected System.Web.UI.WebControls.Panel pnlTabs;
		protected System.Web.UI.HtmlControls.HtmlTable tblTabs;

		protected string IFrameSource
		{
			get
			{
				if (_iFrameSource == null)
				{
					switch (CurrentTab)
					{
						case 0 : 
							_iFrameSource = "Albums.aspx?";
							break;
						case 1 :
							_iFrameSource = "RightsAndSettings.aspx?";
							break;
						// Any other index, including -1, shows the Filler page.
						default : 
							_iFrameSource = "Filler.aspx?";
							break;
					}
					_iFrameSource += QueryStringNoView;
				}
				return _iFrameSource;
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Helper method to fetch query string without 
		/// "albumId" nor "cmd" keys/values.
		/// </summary>
		/// <param name="req"></param>
		/// <returns></returns>
		public static string GetQueryStringNoAlbumNoCommand(System.Web.HttpRequest req)
		{
			// A null request yields an empty string.
			string queryStringNoView = "";
			if (req != null)
			{
				queryStringNoView = "";
				string pAlbumId = PARAMETER_ALBUMID.ToLower();
				string pCommand = PARAMETER_COMMAND.ToLower();
				string[] queryKeys = req.QueryString.AllKeys;
				foreach (string q in queryKeys)
				{
					// Both the album id and command keys are removed, case-insensitively; every
					// other key and value is URL-encoded.
					if (q != null && 
						!q.ToLower().Equals(pAlbumId) &&
						!q.ToLower().Equals(pCommand))
					{
						string[] qValues = req.QueryString.GetValues(q);
						foreach (string v in qValues)
						{
							queryStringNoView += HttpUtility.UrlEncode(q) + "=" + HttpUtility.UrlEncode(v) + "&";
						}
					}
				}
			}
			return queryStringNoView;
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
			if (AlbumId != 0 || Command.Equals(COMMAND_NEW.ToLower()))
			{
				tblTabs.Visible = true;
			}
			else
			{
				tblTabs.Visible = false;
			}

			DrawTabs();
		}

		#region Code
		private void DrawTabs()
		{
			pnlTabs.Controls.Clear();
			
			int selectedTab = CurrentTab;

			HtmlTable tbl = new HtmlTable();
			tbl.CellPadding = 0;
			tbl.CellSpacing = 0;
			HtmlTableRow tr = new HtmlTableRow();
			for (int i = 0; i < tabs.Length; i++)
			{
				HtmlTableCell td = new HtmlTableCell();
				// Inactive tabs get content only for a positive album id. Otherwise the cell stays
				// empty but still gets the click handler.
				if (i == selectedTab)
				{
					td.InnerHtml = "<nobr><span class=\"EPEdit-tabActiveLeft\"></span><span class=\"EPEdit-tabActive\">" +
						Translate("/ImageStoreEPi/Plugin/" + tabs[i]) + "</span><span class=\"EPEdit-tabActiveRight\"></span></nobr>";
				}
                else if(AlbumId > 0)
				{
					td.InnerHtml = "<nobr><span class=\"EPEdit-tabInactiveLeft\"></span><span class=\"EPEdit-tabInactive\">" +
						Translate("/ImageStoreEPi/Plugin/" + tabs[i]) + "</span><span class=\"EPEdit-tabInactiveRight\"></span></nobr>";
				}
                
                // The URL is JavaScript-encoded because it sits inside a single-quoted script
                // literal.
                td.Attributes.Add("onclick", "location='" + HttpUtility.JavaScriptStringEncode("AlbumAdmin.aspx?" + QueryStringNoView + PARAMETER_ALBUM_VIEW + "=" + i) + "'");

				tr.Cells.Add(td);
				tbl.Rows.Add(tr);
			}
			pnlTabs.Controls.Add(tbl);
		}
		#endregion

	}
}
