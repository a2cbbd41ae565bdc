namespace ImageStoreNET.MasterPages
{
    public partial class IVHelpMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
