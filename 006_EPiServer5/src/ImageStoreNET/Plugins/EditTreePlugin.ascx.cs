using System;
using System.Data;
using System.Web.UI;
using System.Xml;
using EPiServer.PlugIn;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Plugins{
	[GuiPlugIn(DisplayName = "ImageVault", Description = "Beldavia ImageVault", LanguagePath = "/lang", Url = "~/ImageStoreNET/Plugins/EditTreePlugin.ascx",Area=PlugInArea.EditPanel | PlugInArea.AdminMenu)]	
	public class EditTreePlugin : System.Web.UI.UserControl
	{
		#region Fields
		protected System.Web.UI.WebControls.Panel pnlAdmin;
		protected System.Web.UI.WebControls.Panel pnlEdit;
		protected System.Web.UI.WebControls.Panel pnlNoAccess;
		protected System.Web.UI.WebControls.Panel pnlDownloadInstructions;
		protected System.Web.UI.WebControls.Label RssFeed;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate5;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate6;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate7;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate8;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate9;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate10;
		protected System.Web.UI.HtmlControls.HtmlImage imgBeldavia;
		protected System.Web.UI.WebControls.Label lblVersion;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate12;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate13;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate11;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate14;
		private ImageStoreNET.CMS.Data.User _currentUser = null;

		#endregion

		#region Properties
		/// <summary>
		/// Gets the current user
		/// </summary>
		public ImageStoreNET.CMS.Data.User CurrentUser {
			get	{
				// The user is looked up once per control instance. In design mode it stays null,
				// so callers must handle a null user.
				if(this._currentUser==null) {
					// Only do this on run time, not on design mode
					if(this.Site==null || this.Site.DesignMode==false) {
						this._currentUser = DataFactory.Instance.ISecurity.CurrentUser();
					}
				}
				return this._currentUser;
			}
		}
		private string _helpBaseUrl = null;
		public string HelpBaseUrl {
			get
			{
				if(this._helpBaseUrl==null) {
					// Translate is given a null fallback, so a missing key leaves this null and it
					// is translated again on the next call.
					this._helpBaseUrl = TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", null);

					// Make sure it ends with /
					if(this._helpBaseUrl!=null && (this._helpBaseUrl.EndsWith("/") == false))
						this._helpBaseUrl +="/";
				}
				return this._helpBaseUrl;
			}
		}
		#endregion


		/// <summary>
		/// Returns the script that opens ImageVault in a dialog
		/// </summary>
		public string OpenIVLink {
			get {

				string queryString="Default2.aspx?applicationMode2="+129;

				string url = DataFactory.Instance.IConfig.RootDir() 
						+ "ImageStoreNET/Edit/" + queryString;

				// Returns script text, not a URL. The dialog opens at 830 x 710 with the user's UI
				// language as the last argument.
				return "IV.OpenDialog('" + url + "', null, null, 'width=830,height=710,resizable=yes,scrollbars=no', '" + this.CurrentUICultureName + "')";
			}
		}

		/// <summary>
		/// The culture - part of the Echo string to ImageVault that defines the UI language.
		/// </summary>
		private string CurrentUICultureName {
			get {
				// Only a non-empty language is cached. An empty result is fetched again on every
				// access.
				if(string.IsNullOrEmpty(this._currentUICultureName)) {
					this._currentUICultureName = DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
				}
				return this._currentUICultureName;
			}
		}

		/// <summary>
		/// Create Child Controls
		/// </summary>
		protected override void CreateChildControls()	{
			base.CreateChildControls();
		}


		private string _currentUICultureName;
		#region Events handler
		/// <summary>
		/// Handles Page_Load event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// All four panels are hidden first, so if the license check fails the control shows
			// only the license message.
			this.pnlEdit.Visible = false;
			this.pnlAdmin.Visible = false;
			this.pnlNoAccess.Visible = false;
			this.pnlDownloadInstructions.Visible = false;
			try 
			{
				// Validates the license
				ImageStoreNET.License.IVLicenseRuntime.ValidateLicense(null);
			}
			catch (Se.AlteTec.License.LicenseException lex)
			{
				// Write the error message
				this.Response.Write(lex.Message);

				// Exit the load method - the control will be empty 
				return;
			}


			// The no-access panel is shown by default and hidden as soon as the user is an editor
			// or an admin. A user in both groups sees both the edit and the admin panel.
			this.pnlNoAccess.Visible = true;

			if (IsCurrentUserEditor()) 
			{
				this.pnlEdit.Visible=true;
				this.pnlNoAccess.Visible = false;
			}
			if (IsCurrentUserAdmin()) 
			{
				this.pnlAdmin.Visible=true;
				this.pnlNoAccess.Visible = false;
			}

			this.lblVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (DataFactory.Instance.EnableRss)
			{
				// The feed is only built when the label has no text yet.
				if (this.RssFeed.Text=="")
				{
					// The cached text lives on the shared DataFactory instance. Once it is set,
					// later loads reuse it and never fetch the feed again.
					string cachedString = DataFactory.Instance.CachedRssString;
					if (cachedString == null)
					{
						try
						{
							string feedUrl = TranslateClass.Translate("/ImageStoreEPi/Plugin/RssPath", "http://news.example/templates/RssProvider.aspx?epslanguage=EN");

							//create a new webrequest and get a new webresponse
							System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(feedUrl);
							// Timeout is in milliseconds, so the fetch gives up after 10 seconds.
							req.Timeout=10000;
							System.Net.HttpWebResponse rep = (System.Net.HttpWebResponse)req.GetResponse();

							//create a new xmlreader with the stream of the webresponse
							XmlTextReader xmlreader = new XmlTextReader(rep.GetResponseStream());
							// With no resolver, no external DTDs or entities are fetched while the
							// feed is parsed.
							xmlreader.XmlResolver = null;
							if (xmlreader.Read())
							{
								//create a new dataset and read the xml file into the dataset
								DataSet ds = new DataSet();
								// The code takes table 1 of the inferred DataSet as the channel
								// (for its title) and table 2 as the items. At most the first 5
								// items are shown.
								ds.ReadXml(xmlreader);

								//get the title of the rss feed
								string title = ds.Tables[1].Rows[0]["title"].ToString();

								//set the text for headLabel
								RssFeed.Text = System.Web.HttpUtility.HtmlEncode(title) + "<hr/>";
				
								//go thorugh the entries in the feed and put them in a place where they can be seen
								for(int x = 0; x < ds.Tables[2].Rows.Count && x < 5; x++)
								{
									//get the date
									DateTime dt= DateTime.Parse(ds.Tables[2].Rows[x]["date"].ToString());

									//set the text for the l2.text-label
									string link = ds.Tables[2].Rows[x]["link"].ToString();
									// Links without an http or https scheme are rendered as "#",
									// so no other scheme reaches the href.
									if (!link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !link.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) link = "#";
									RssFeed.Text += "<a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(link) + "\" target=\"_blank" + "\">" + System.Web.HttpUtility.HtmlEncode(ds.Tables[2].Rows[x]["title"].ToString()) + "</a><br />";
									RssFeed.Text += "<i>" + dt.ToShortDateString() + "</i><br />";
									RssFeed.Text += System.Web.HttpUtility.HtmlEncode(ds.Tables[2].Rows[x]["description"].ToString()) + "<br />";
									RssFeed.Text += "<hr />";

								}
								RssFeed.Text += "<br/>";
							}
							xmlreader.Close();
							rep.Close();
						}
						catch (Exception)
						{
							// Any failure (timeout, bad XML, missing table or column, bad date)
							// replaces the partly built text with this message.
							RssFeed.Text = TranslateClass.Translate("/ImageStoreEPi/Plugin/RssUnavailable", "The RSS feed is currently unavailable");
						}
						// The failure message is cached as well, so it stays until the cached
						// string is reset elsewhere.
						DataFactory.Instance.CachedRssString = RssFeed.Text;
					}
					else {
						this.RssFeed.Text = cachedString;
					}
				}
			}
			else
			{
				// With RSS disabled, any text left in the label is cleared.
				if (this.RssFeed.Text!="")
				{
					this.RssFeed.Text="";
				}
			}
		}

		#endregion

		#region Internal methods
		/// <summary>
		/// Checks if the current user is in the list of admin groups
		/// </summary>
		/// <returns></returns>
		private bool IsCurrentUserAdmin() 
		{
			return DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.AdminGroups);
		}

		/// <summary>
		/// Checks if the current user is in the list of edit groups
		/// </summary>
		/// <returns></returns>
		private bool IsCurrentUserEditor()
		{
			return  DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.EditorGroups); 
		}
		#endregion
		
		#region Web Form Designer generated code
		/// <summary>
		/// Raises OnInit event
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Initializes component
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
