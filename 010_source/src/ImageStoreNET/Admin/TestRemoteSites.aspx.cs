/*
 * Builds an admin page that tests each configured remote site by calling the Test operation of its
 * authentication web service. It writes one line per site into OutuptLabel: the returned text in
 * green on success, or the exception message in red on failure.
 */
namespace ImageStoreNET.Admin
{
    using EPiServer.WebServices;
    using ImageStoreNET.Classes.Data;
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class TestRemoteSites : Page
    {
        protected HtmlForm form1;
        protected Label OutuptLabel;

        protected void Page_Load(object sender, EventArgs e)
        {
            RemoteSitesConfigurationElementCollection remoteSites = DataFactory.Instance.RemoteSites;

            // Clears text from any earlier render, since the loop below only appends to the label.
            OutuptLabel.Text = "";

            if (remoteSites.Count > 0)
            {
                foreach (RemoteSitesConfigurationElement element in remoteSites)
                {
                    // The site's URL, name and credentials are copied from configuration into a
                    // RemoteSite, which TestClient uses both to build the service URL and as its
                    // credentials object.
                    RemoteSite site = new RemoteSite();

                    site.Url = element.Url;
                    site.Name = element.Name;
                    site.UserName = element.UserName;
                    site.Password = element.Password;
                    site.IsTrusted = true;

                    OutuptLabel.Text += element.Url + ": ";

                    try
                    {
                        TestClient client = new TestClient(site, "/ImageStoreNET/WS/AuthenticationService/AuthenticationService.asmx");

                        OutuptLabel.Text += "<span style=\"color:green;\">" + System.Web.HttpUtility.HtmlEncode(client.Test()) + "</span><br />";
                    }
                    catch (Exception exc)
                    {
                        // A failure is written for this site only and the loop continues, so one
                        // unreachable site does not stop the rest from being tested.
                        OutuptLabel.Text += "<span style=\"color:red;\">" + System.Web.HttpUtility.HtmlEncode(exc.Message) + "</span><br />";
                    }

                    OutuptLabel.Text = OutuptLabel.Text ?? "";
                }
            }
            else
            {
                 // Replaces the cleared label when the configured collection is empty.
                 OutuptLabel.Text = "No remote sites specified";
            }
        }
    }
}
