/*
 * Lists categories and creates, renames and deletes them on one page. The first request reads the
 * Command query value: "edit" opens the form for the category named by the id parameter, "new"
 * opens an empty form, and any other value or none shows only the list. Each list row links back
 * to this page with command=edit&id=…, and the New button redirects with command=new. Add, update,
 * delete and cancel each end with a redirect to the bare path, which drops the command and returns
 * the page to its list-only state, except when a validation error must be shown.
 */
namespace ImageStoreNET.Admin
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using ImageStoreNET.Classes.Data;
    using ImageStoreNET.Classes;
    using Se.AlteTec;
    using System.Text;

    public class Categories : AdminBaseForm
    {
        #region UI-elements

        protected System.Web.UI.WebControls.Button btnNew;
        protected System.Web.UI.WebControls.Label lblNewEditTitle;
        protected System.Web.UI.WebControls.Button btnAdd;
        protected System.Web.UI.WebControls.Button btnUpdate;
        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Panel pnlNewEdit;
        protected System.Web.UI.WebControls.PlaceHolder plhCategories;
        protected System.Web.UI.WebControls.TextBox txtCategory;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected HtmlTableRow tblValidationError;
        protected System.Web.UI.WebControls.Label txtValidationError;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
        protected HtmlTableCell Td1;
        protected HtmlTableCell cellCategoryUsage;
        #endregion

        #region Attributes and properties

        /// <summary>
        /// Null means not yet built. Help2Url fills it on its first read by appending the category
        /// help page to HelpBaseUrl.
        /// </summary>
        private string _help2Url = null;

        public string DeleteMeteDataConfirmMessage
        {
            get
            {
                return TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ConfirmDeleteMessage");
            }
        }

        protected string Help2Url
        {
            get
            {
                if (_help2Url == null)
                    _help2Url = HelpBaseUrl + "FunctionHelp/CategoryAdmin.htm";
                return _help2Url;
            }
        }

        #endregion

        #region Page events

        private void Page_Load(object sender, System.EventArgs e)
        {
            btnNew.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/NewCategoryButton");
            btnAdd.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/AddButton");
            btnUpdate.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/UpdateButton");
            btnDelete.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/DeleteButton");
            btnCancel.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/CancelButton");
            // ConfirmDelete runs in the browser, and a false return from onclick stops the form
            // from posting back, so btnDelete_Click only runs after the user agrees.
            btnDelete.Attributes.Add("onclick", "return ConfirmDelete();");
            // The usage cell starts hidden on every request, and only RenderCategoryUsage can show
            // it.
            cellCategoryUsage.Visible = false;

            if (!IsPostBack)
            {
                string mode = "";
                pnlNewEdit.Visible = false;
                tblValidationError.Visible = false;

                // The QueryString lookup ignores case, and the value is compared in upper case
                // below, so the "command=new" written by btnNew_Click matches as well as
                // "Command=NEW".
                if (Request.QueryString["Command"] != null)
                {
                    mode = Request.QueryString["Command"].ToString();
                }

                // fill categorylist
                FillCategoryList();

                if (mode.ToUpper() == "EDIT")
                {
                    pnlNewEdit.Visible = true;
                    lblNewEditTitle.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/EditCategoryHeading");
                    btnAdd.Visible = false;
                    btnUpdate.Visible = true;
                    btnDelete.Visible = true;

                    // find out if the category is used or not. If it is used reset the button.
					btnDelete.Enabled = !DataFactory.Instance.IsCategoryUsed(this.SelectedCategoryID);

                    // FillForm and RenderCategoryUsage both use SelectedCategoryID, which reads
                    // the id parameter once and caches it.
                    FillForm(this.SelectedCategoryID);
                    RenderCategoryUsage();
                }
                else if (mode.ToUpper() == "NEW")
                {
                    pnlNewEdit.Visible = true;
                    lblNewEditTitle.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/NewCategoryHeading");
                    btnAdd.Visible = true;
                    btnUpdate.Visible = false;
                    btnDelete.Visible = false;
                    txtCategory.Text = "";
                }
                else
                {
                    pnlNewEdit.Visible = false;
                }
            }
        }
        #endregion

        #region Eventhandlers

        private void btnNew_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(Request.Path + "?command=new");
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            // Any text with one or more characters passes this check; an empty box shows the error
            // row and skips the redirect.
            if (txtCategory.Text.Length > 0)
            {
                // Passes 0 as the id where btnUpdate_Click passes SelectedCategoryID; the call is
                // the same otherwise.
                DataFactory.Instance.UpdateCategory(0, txtCategory.Text);
                Response.Redirect(Request.Path);
            }
            else
            {
                tblValidationError.Visible = true;
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorValidatingCategoryName");
            }
        }
        /// <summary>
        /// int.MinValue marks "not yet read", so the request parameter is parsed at most once per
        /// page instance.
        /// </summary>
        private int _selectedCategoryID = int.MinValue;
        protected int SelectedCategoryID
        {
            get
            {
                if (this._selectedCategoryID == int.MinValue)
                    this._selectedCategoryID = StringUtil.ToInt(Request[PARAMETER_ID], 0);
                return _selectedCategoryID;
            }
        }

        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            if (txtCategory.Text.Length > 0)
            {
                DataFactory.Instance.UpdateCategory(this.SelectedCategoryID, txtCategory.Text);
                Response.Redirect(Request.Path);
            }
            else
            {
                tblValidationError.Visible = true;
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorValidatingCategoryName");
            }
        }

        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            if (DataFactory.Instance.Categories.GetCategoryById(SelectedCategoryID) != null)
            {	//Write to database only if no other process have modified categories in the meantime!
                DataFactory.Instance.DeleteCategory(SelectedCategoryID);
                DataFactory.Instance.Categories = null;
            }
            else
            {	//Category have been removed by another process!
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/CategoriesAdmin/ErrorDeleting");
                tblValidationError.Visible = true;
            }

            // The redirect happens only when no error row was made visible above; on the error
            // path the page renders again with the message.
            if (!tblValidationError.Visible) 
			{
				Response.Redirect(Request.Path);
			}
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(Request.Path);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The category list is sorted by name, and each category becomes one clickable table row
        /// plus a one-pixel spacer row, all written as a single literal into plhCategories.
        /// </summary>
        private void FillCategoryList()
        {
            // create categorylistobject
            ImageStoreNET.Classes.Data.CategoryList categoryList = DataFactory.Instance.Categories;
            categoryList.SortByName();
            // put content in a placeholder

            StringBuilder sb = new StringBuilder("");

            foreach (ImageStoreNET.Classes.Data.Category cat in categoryList)
            {
                sb.Append("<tr style='cursor:hand;' class=\"IV-ListingRow\" ONMOUSEOVER=\"onMouseOver(this)\" ONMOUSEOUT=\"onMouseOut(this)\" ");
                // A click sends the browser to this page's own file path with command=edit and the
                // category's id, which opens the edit form on the next request.
                sb.Append("ONCLICK=\"document.location.href='" + Request.FilePath + "?command=edit&id=" + cat.Id + "';\">\n");
                sb.Append("<td>" + base.Server.HtmlEncode(cat.Name));
                // The translated name is added in parentheses only when it differs from the stored
                // name, and both are HTML-encoded before output.
                if (cat.TranslatedName != cat.Name) sb.Append(" (" + base.Server.HtmlEncode(cat.TranslatedName) + ")");
                sb.Append("</td></tr><tr class=\"IV-ListingSpaceRow\"><td class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>\n");
            }
            plhCategories.Controls.Add(new LiteralControl(sb.ToString()));
        }

        private void FillForm(int CategoryID)
        {
            ImageStoreNET.Classes.Data.Category cat = DataFactory.Instance.Categories.GetCategoryById(CategoryID);
            txtCategory.Text = cat.Name;
        }

        private void RenderCategoryUsage()
        {
            // Shows at most 15 items that use the selected category; the cell stays hidden when
            // the result is null or empty.
            DataObjectList dataObjects = DataFactory.Instance.GetDataObjectsUsingCategory(SelectedCategoryID);

            this.cellCategoryUsage.Visible = ((dataObjects != null) && dataObjects.Count > 0);

            if (dataObjects == null) return;

            // With 40 items, this writes "(15 / 40)" above the first 15 entries; with 15 or fewer
            // items, no counter is written.
            if (dataObjects.Count > 15)
                this.cellCategoryUsage.Controls.Add(new LiteralControl("(" + 15 + " / " + dataObjects.Count + ")<br><br>"));

            for (int i = 0; i < 15 && i < dataObjects.Count; i++)
            {
                DataObject dataObject = dataObjects[i];
                // Each entry shows the album name, then the default metadata value in bold, then
                // the object id in parentheses, with both texts HTML-encoded.
                this.cellCategoryUsage.Controls.Add(new LiteralControl(Server.HtmlEncode(dataObject.TranslatedAlbumName) + "<b> / " + Server.HtmlEncode(dataObject.MetaDataDefaultValue) + "</b> (" + dataObject.Id + ")<br>"));
            }

        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so that the click and load handlers are
            // attached during initialization.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
