/*
 * Code-behind for a CMS GUI plug-in user control. On each load it checks the license and then
 * shows the edit panel, the admin panel or the no-access panel according to the current user's
 * roles. It also writes the assembly version and fills a news label from an RSS feed. The feed
 * markup is stored on DataFactory.Instance, so later loads reuse it instead of making the web
 * request again. CurrentUser, HelpBaseUrl and the UI culture name are looked up lazily and kept in
 * fields, and OpenIVLink builds a script call string for the markup.
 */
using System;
using System.Xml;
using System.Data;
using System.Net;
using System.IO;
using EPiServer.PlugIn;
using Se.AlteTec.License;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.License;

namespace ImageStoreNET.Plugins
{
	/// <summary>
	/// Summary description for EditTreePlugin.
	/// </summary>
	/// 
	[GuiPlugIn(DisplayName = "ImageVault", Description = "Beldavia ImageVault", Area = PlugInArea.ActionWindow | PlugInArea.EditPanel, Url = "~/ImageStoreNET/Plugins/EditTreePlugin.ascx" ,LanguagePath = "/lang")]
	public abstract class EditTreePlugin : System.Web.UI.UserControl
	{
		/// <summary>
		/// Cache for CurrentUser; stays null in design mode, where no lookup is made at all.
		/// </summary>
		private ImageStoreNET.CMS.Data.User _currentUser;


		/// <summary>
		/// Gets the current logged-in user
		/// </summary>
		public ImageStoreNET.CMS.Data.User CurrentUser
		{
			get
			{
				if (_currentUser == null)
				{
					// Do not retrieve current user when in DesignMode
					if ((Site == null) || (!Site.DesignMode))
					{
						// Looked up once per control instance; later reads return the stored user.
						_currentUser = Classes.Data.DataFactory.Instance.ISecurity.CurrentUser();
					}
				}
				return _currentUser;
			}
		}

		/// <summary>
		/// The visibility of these four panels is reset and decided again in Page_Load on every
		/// request.
		/// </summary>
		protected System.Web.UI.WebControls.Panel pnlAdmin;
		protected System.Web.UI.WebControls.Panel pnlEdit;
		protected System.Web.UI.WebControls.Panel pnlNoAccess;
		protected System.Web.UI.WebControls.Panel pnlDownloadInstructions;
		protected System.Web.UI.WebControls.Label RssFeed;
		#region Help
		/// <summary>
		/// Null until first read; if the translation returns null it stays null and is looked up
		/// again on the next read.
		/// </summary>
		private string _helpBaseUrl;

		/// <summary>
		/// Gets the base url (web path) that the admin interface will use when using context sensitive help
		/// </summary>
		public string HelpBaseUrl
		{
			get
			{
				if (_helpBaseUrl == null)
				{
					_helpBaseUrl = Classes.TranslateClass.Translate("/ImageStoreEPi/HelpPages/HelpPath", null);
					if (_helpBaseUrl != null)
					{
						// Ensures a trailing slash so page names can be appended directly, e.g.
						// "help" becomes "help/".
						if (!_helpBaseUrl.EndsWith("/"))
						{
							_helpBaseUrl = _helpBaseUrl + "/";
						}
					}
				}
				return _helpBaseUrl;
			}
		}
		#endregion

		#region Property CurrentUiCultureName
		private string _currentUICultureName;
		private string CurrentUICultureName
		{
			get
			{
				// A null or empty result is not kept, so the language is requested again on every
				// read until a non-empty value comes back.
				if (String.IsNullOrEmpty(_currentUICultureName) == true)
				{
					_currentUICultureName = Classes.Data.DataFactory.Instance.ISecurity.GetCurrentUserLanguage();
				}
				return _currentUICultureName;
			}
		}
		#endregion

		#region Methods..
		public string OpenIVLink
		{
			get
			{
				// Builds a JavaScript call that opens Default2.aspx under the root directory in an
				// 830x710 dialog, passing the user's culture name last; with root "/" the link is
				// "/ImageStoreNET/Edit/Default2.aspx?applicationMode2=" followed by the enum's
				// integer value.
				string url = "Default2.aspx?applicationMode2=" + (int)AdminTab.ExtensionOpenIV;
				string link = Classes.Data.DataFactory.Instance.IConfig.RootDir() +
					"ImageStoreNET/Edit/" + url;
				return "IV.OpenDialog(\'" + link + "', null, null, " +
					"\'width=830,height=710,resizable=yes,scrollbars=no', " + "\'" + CurrentUICultureName + "\')";
			}
		}
		#endregion

		#region Override
		#region CreateChildControls
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}
		#endregion

		#region Page_Load
		/// <summary>
		/// Attached to the Load event in InitializeComponent.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// All panels start hidden, so a failed license check leaves none of them shown.
			pnlEdit.Visible = false;
			pnlAdmin.Visible = false;
			pnlNoAccess.Visible = false;
			pnlDownloadInstructions.Visible = false;

			try
			{
				IVLicenseRuntime.ValidateLicense(null);
			}
			catch (LicenseException licenceEx)
			{
				// The license message is written straight into the response, and the rest of the
				// load, including the version and RSS, is skipped.
				Response.Write(licenceEx.Message);
				return;
			}
			
			// No-access is the default and either role hides it; a user in both roles sees both
			// the edit and admin panels.
			pnlNoAccess.Visible = true;

			if (IsCurrentUserEditor())
			{
				pnlEdit.Visible = true;
				pnlNoAccess.Visible = false;
			}

			if (IsCurrentUserAdmin())
			{
				pnlAdmin.Visible = true;
				pnlNoAccess.Visible = false;
			}

			//editorverison
            lblVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if(Classes.Data.DataFactory.Instance.EnableRss)
            {
                // Only fills the label while it is still empty, so text already present, such as
                // text restored from view state on postback, is left as it is.
                if(RssFeed.Text == "")
                {
                    string instanceItem = Classes.Data.DataFactory.Instance.CachedRssString;
                    // A cached string is reused without any request, including a failure message
                    // cached earlier.
                    if(instanceItem != null)
                    {
                        RssFeed.Text = instanceItem;
                    }
                    else
                    {
                        //Try update RSS
                        try
                        {
                            // The feed location comes from the translation file, falling back to
                            // the default given here.
                            string RssUrl = Classes.TranslateClass.Translate("/ImageStoreEPi/Plugin/RssPath", "http://news.example/templates/RssProvider____385.aspx?epslanguage=EN");
                            HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(RssUrl);
							wreq.Timeout = 10000; // 10s
                            HttpWebResponse wres = (HttpWebResponse)wreq.GetResponse();
                            XmlTextReader xtr = new XmlTextReader(wres.GetResponseStream());
                            // With no resolver, external DTDs or entities referenced by the feed
                            // are not fetched.
                            xtr.XmlResolver = null;
                            // If the reader yields no node, the label stays empty and that empty
                            // string is what gets cached below.
                            if (xtr.Read())
                            {
                                DataSet ds = new DataSet();
                                ds.ReadXml(xtr);
                                // ReadXml maps the RSS elements to tables: table 1 is used as the
                                // channel, whose first row's title becomes the headline, and table
                                // 2 as the items.
                                string headline = ds.Tables[1].Rows[0]["title"].ToString();
                                RssFeed.Text = Server.HtmlEncode(headline) + "<hr/>";
                                // At most five items are rendered, each as a link, a date, a
                                // description and a rule.
                                for (int i = 0; i < ds.Tables[2].Rows.Count && i < 5; i++)
                                {
                                    string link = ds.Tables[2].Rows[i]["link"].ToString();
                                    // Links with any other scheme are replaced by "#", and all
                                    // feed text is HTML-encoded before it is added.
                                    if (!link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !link.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                                        link = "#";
                                    RssFeed.Text += "<a href=\"" + Server.HtmlEncode(link) + "\" target=\"_blank\">" + Server.HtmlEncode(ds.Tables[2].Rows[i]["title"].ToString()) + "</a><br />";
                                    // A date that DateTime.Parse rejects throws, and like any
                                    // other error here it replaces the whole text with the
                                    // unavailable message.
                                    DateTime dt = DateTime.Parse(ds.Tables[2].Rows[i]["date"].ToString());
                                    RssFeed.Text += "<i>" + dt.ToShortDateString() + "</i><br />";
                                    RssFeed.Text += Server.HtmlEncode(ds.Tables[2].Rows[i]["description"].ToString()) + "<br />";
                                    RssFeed.Text += "<hr />";
                                }
                                RssFeed.Text += "<br/>";
                            }
                            xtr.Close();
                            wres.Close();
                        }
                        catch (Exception)
                        {
                            RssFeed.Text = Classes.TranslateClass.Translate("/ImageStoreEPi/Plugin/RssUnavailable", "The RSS feed is currently unavailable");
                        }
                        // Stores the result, either feed markup or failure text, so later loads
                        // skip the request.
                        Classes.Data.DataFactory.Instance.CachedRssString = RssFeed.Text;
                    }
                }
            }
            else
            {
                // Clears the label when RSS is disabled.
                if (RssFeed.Text != "")
                    RssFeed.Text = "";
            }
		}

		/// <summary>
		/// Returns true if the current user is admin user in ImageVault
		/// </summary>
		/// <returns>true if admin user</returns>
		private bool IsCurrentUserAdmin()
		{
			// Checks the current user against the configured admin groups through the security
			// provider.
			return Classes.Data.DataFactory.Instance.ISecurity.IsCurrentUserInRole(Classes.Data.DataFactory.Instance.AdminGroups);
		}

		/// <summary>
		/// Returns true if the current user is editor user in ImageVault
		/// </summary>
		/// <returns>true if editor user</returns>
		private bool IsCurrentUserEditor()
		{
			return Classes.Data.DataFactory.Instance.ISecurity.IsCurrentUserInRole(Classes.Data.DataFactory.Instance.EditorGroups);
		}
		#endregion

		

		#region OnInit
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Page_Load is attached to Load by InitializeComponent before base initialization
			// runs.
			base.OnInit(e);
		}
		#endregion

		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#endregion

		/// <summary>
		/// Filled with the executing assembly's version after a successful license check.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblVersion;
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
		protected ImageStoreNET.Classes.Web.UI.Translate Translate12;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate13;
		protected System.Web.UI.HtmlControls.HtmlImage imgBeldavia;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate11;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate14;
	}
}
