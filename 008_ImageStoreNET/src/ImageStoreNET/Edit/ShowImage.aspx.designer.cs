namespace ImageStoreNET.Edit
{
    public partial class ShowImage
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Literal ltrHeading;
        protected global::System.Web.UI.WebControls.PlaceHolder plhFileInformation;
        protected global::System.Web.UI.WebControls.Panel pnlViewImage;
        protected global::System.Web.UI.WebControls.PlaceHolder plhPreview;
        protected global::System.Web.UI.WebControls.Image imgPreview;
        protected global::System.Web.UI.WebControls.PlaceHolder plhMediaPreview;
        protected global::System.Web.UI.WebControls.LinkButton btnChangeView;
    }
}
