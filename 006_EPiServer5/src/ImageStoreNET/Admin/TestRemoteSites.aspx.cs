/*
 * Admin page that checks the connection to every configured remote site on each load. For each
 * configuration entry it builds a RemoteSite, runs a TestClient against it, and appends the site
 * URL to the label followed by either a green result or a red error message.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.WS.AuthenticationService;
using EPiServer.DataAbstraction;
using System.Web.UI;
using System.Web;
using ImageStoreNET.Classes;

namespace ImageStoreNET.Admin
{
    public partial class TestRemoteSites : Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            RemoteSitesConfigurationElementCollection remoteSites = DataFactory.Instance.RemoteSites;
            // Cleared first because the loop below only appends to it.
            OutuptLabel.Text = "";
            
            if (remoteSites.Count > 0) {
                foreach(RemoteSitesConfigurationElement item in remoteSites) {
                    RemoteSite site = new RemoteSite();
                    site.Url = item.Url;
                    site.Name = item.Name;
                    site.UserName = item.UserName;
                    site.Password = item.Password;
                    site.IsTrusted = true;
                    OutuptLabel.Text += item.Url + ": ";
                    try {
                        TestClient client = new TestClient(site, "/ImageStoreNET/WS/AuthenticationService/AuthenticationService.asmx");
                        // The test result here and the exception message below are both
                        // HTML-encoded, because the label text is emitted as markup.
                        OutuptLabel.Text += "<span style=\"color:green;\">" + HttpUtility.HtmlEncode(client.Test()) + "</span><br />";
                    } catch(Exception err) {
                        OutuptLabel.Text += "<span style=\"color:red;\">" + HttpUtility.HtmlEncode(err.Message) + "</span><br />";
                    }
                    OutuptLabel.Text += "";
                }
            } else {
                OutuptLabel.Text = "No remote sites specified";
            }
            
        }
    }
}
