namespace ImageStoreNET.Admin
{
    public partial class TestRemoteSites
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label OutuptLabel;
    }
}
