/*
 * An admin page that lists every metadata definition as a clickable table row and lets the user
 * create, edit or delete one. On the first GET the list is rendered sorted by name. If the query
 * string carries both an id and Command=edit, the edit panel is filled from the stored item, the
 * id is kept in view state and the data type is locked. The Add and Update buttons build a
 * MetaData object from the form and pass it to DataFactory.UpdateMetaData, then redirect to the
 * bare path on success. Delete checks usage first, and the data-type dropdown drives the
 * must-be-entered checkbox through ValidateDataType.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Web.UI;
using Se.AlteTec;

namespace ImageStoreNET.Admin
{
    public class MetaDataForm : AdminBaseForm
    {
        protected System.Web.UI.WebControls.Label lblAlbums;
        protected System.Web.UI.WebControls.Button btnNew;
        protected System.Web.UI.WebControls.Label lblNewEditTitle;
        protected System.Web.UI.WebControls.Label txtValidationError;
        protected PlaceHolder lblMetaData;
        protected System.Web.UI.WebControls.PlaceHolder plhMetadataHeadings;
        protected System.Web.UI.WebControls.Button btnAdd;
        protected System.Web.UI.WebControls.Button btnUpdate;
        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Panel pnlNewEdit;
        protected System.Web.UI.HtmlControls.HtmlTableRow tblValidationError;
        protected System.Web.UI.HtmlControls.HtmlTableCell Td1;
        protected System.Web.UI.WebControls.TextBox txtMetaData;
        protected System.Web.UI.WebControls.TextBox txtMetaDataDesc;
        protected System.Web.UI.WebControls.CheckBox chkMustBeEntered;
        protected System.Web.UI.WebControls.CheckBox chkDefaultShow;
        protected System.Web.UI.WebControls.CheckBox chkUseAsAltText;
        protected Translate Translate1;
        protected Translate Translate2;
        protected Translate Translate3;
        protected Translate Translate5;
        protected Translate Translate6;
        protected Translate Translate7;
        protected Translate Translate9;
        protected Translate Translate4;
        protected Translate Translate8;
        protected Translate Translate10;
        protected Translate Translate11;
        protected DropDownList dd_dataType;
        protected DropDownList ddIptcKeys;
        protected System.Web.UI.HtmlControls.HtmlTableCell cellMetadataUsage;

        /// <summary>
        /// Cap on usage entries listed by RenderMetadataUsage; when more exist, a "(15 / N)" count
        /// is written before the first 15.
        /// </summary>
        private const int MAXNUM_METADATA_USAGE_DISPLAY = 15;

        /// <summary>
        /// Cached result of SelectedMetaData, loaded at most once per request.
        /// </summary>
        private ImageStoreNET.Classes.Data.MetaData _selectedMetaData = null;
        private int _metadataId = -1;

        /// <summary>
        /// int.MinValue means "not read yet", so a parsed 0 or negative id is still cached and not
        /// re-read.
        /// </summary>
        private int _selectedMetaDataID = int.MinValue;

        /// <summary>
        /// Loads the item named by the request id on first access; it stays null when that id is 0
        /// or negative, so callers must check for null.
        /// </summary>
        private ImageStoreNET.Classes.Data.MetaData SelectedMetaData
        {
            get
            {
                if (_selectedMetaData == null && SelectedMetaDataID > 0)
                {
                    _selectedMetaData = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(SelectedMetaDataID);
                }
                return _selectedMetaData;
            }
        }

        /// <summary>
        /// Request[] searches the query string, form, cookies and server variables in turn, so the
        /// id can come from any of them.
        /// </summary>
        private int SelectedMetaDataID
        {
            get
            {
                if (_selectedMetaDataID == int.MinValue)
                {
                    _selectedMetaDataID = StringUtil.ToInt(Request[PARAMETER_ID]);
                }
                return _selectedMetaDataID;
            }
        }

        /// <summary>
        /// Id of the item being edited, read from view state rather than the request, so Update and
        /// Delete postbacks act on the item opened for editing.
        /// </summary>
        private int MetadataID
        {
            get
            {
                // The cached value is 0 or more after the first read, so view state is consulted
                // only once per request; a missing key converts to 0.
                if (_metadataId < 0)
                {
                    try
                    {
                        _metadataId = Convert.ToInt32(ViewState["MetaDataID"]);
                    }
                    catch (Exception)
                    {
                        _metadataId = 0;
                    }
                }

                return _metadataId;
            }
        }

        /// <summary>
        /// EnsureChildControls makes sure the dropdown exists; if nothing is selected, SelectedItem
        /// is null and this getter throws.
        /// </summary>
        private int SelectedMetaDataTypeId
        {
            get
            {
                EnsureChildControls();

                return int.Parse(dd_dataType.SelectedItem.Value);
            }
        }

        public string DeleteMetaDataConfirmMessage
        {
            get { return TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ConfirmDeleteMessage"); }
        }

        private string _iptcDropDownClientID = null;

        /// <summary>
        /// Caches the rendered client id of the IPTC dropdown; it is protected so page markup can
        /// reference it.
        /// </summary>
        protected string IptcDropDownClientID
        {
            get
            {
                if (_iptcDropDownClientID == null)
                {
                    _iptcDropDownClientID = ddIptcKeys.ClientID;
                }

                return _iptcDropDownClientID;
            }
        }

        /// <summary>
        /// Runs on every request before the button handlers, so button texts and default visibility
        /// are reset each time; only the first GET fills the list and the edit form.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            btnNew.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/NewButton");
            btnAdd.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/AddButton");
            btnUpdate.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/UpdateButton");
            btnDelete.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DeleteButton");
            btnCancel.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/CancelButton");

            // The client-side confirm returns false to cancel the postback, in which case
            // btnDelete_Click never runs.
            btnDelete.Attributes.Add("onclick", "return ConfirmDelete();");

            plhMetadataHeadings.Visible = true;
            // The usage cell is hidden by default; only RenderMetadataUsage can make it visible.
            cellMetadataUsage.Visible = false;

            if (!IsPostBack)
            {
                string mode = "";

                pnlNewEdit.Visible = false;
                tblValidationError.Visible = false;

                // Both the id and Command must be present; otherwise mode stays empty and only the
                // list is shown.
                if (Request.QueryString[PARAMETER_ID] != null && Request.QueryString["Command"] != null)
                {
                    mode = Request.QueryString["Command"].ToString();
                }
                // The row whose id equals the request id is rendered with the selected style.
                RenderMetaData(this.SelectedMetaDataID);

                dd_dataType.Enabled = true;

                if (mode.ToUpper() == "EDIT")
                {
                    pnlNewEdit.Visible = true;
                    lblNewEditTitle.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/EditHeading");
                    btnAdd.Visible = false;
                    btnUpdate.Visible = true;
                    btnDelete.Visible = true;

                    // DefaultShow items have no delete button at all. Items still in use get a
                    // disabled button with a tooltip and a usage list. All other items can be
                    // deleted.
                    if (SelectedMetaData != null && SelectedMetaData.DefaultShow)
                    {
                        btnDelete.Visible = false; // You are not allowed to delete a system-metadata
                    }
                    else if (DataFactory.Instance.IsMetaDataUsed(SelectedMetaDataID))
                    {
                        btnDelete.Enabled = false;
                        btnDelete.Attributes.Add("title", TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/DeleteButtonDisabledTooltip"));
                        RenderMetadataUsage();
                    }
                    else
                    {
                        btnDelete.Enabled = true;
                        btnDelete.Attributes.Remove("title");
                    }

                    //Data Type cannot be changed later
                    dd_dataType.Enabled = false;

                    // Must come before PopulateDataTypeBox, which reads MetadataID from view state
                    // to choose the offered types.
                    ViewState.Add("MetaDataID", SelectedMetaDataID);
                    ImageStoreNET.Classes.Data.MetaData metaData
                        = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(SelectedMetaDataID);

                    PopulateDataTypeBox();
                    int metaDataTypeId = metaData.MetaDataType.MetaDataTypeId;
                    // Selects the item whose value equals the stored type id, e.g. type 3 matches
                    // "3"; if none matches, the default selection stays.
                    for (int i = 0; i < dd_dataType.Items.Count; i++)
                    {
                        if (dd_dataType.Items[i].Value == "" + metaDataTypeId)
                        {
                            dd_dataType.SelectedIndex = i;
                            break;
                        }
                    }
                    // Applies the type's must-be-entered rule to the checkbox's enabled state; the
                    // lines below then set its checked state from the stored value.
                    ValidateDataType();

                    PopulateIptcKeysBox();
                    ImageStoreNET.Classes.Data.MetaData md = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(SelectedMetaDataID);
                    // The IPTC mapping stays editable only for type ids of 1 or less; other types
                    // get a disabled dropdown.
                    if (metaDataTypeId > 1)
                    {
                        ddIptcKeys.Enabled = false;
                    }
                    else if (md != null)
                    {
                        ddIptcKeys.SelectedValue = "" + md.IptcKeyID;
                    }

                    chkUseAsAltText.Checked = md.UseAsSystemAltText;
                    txtMetaData.Text = metaData.Name;
                    txtMetaDataDesc.Text = metaData.Description;
                    if (metaData.MustBeEntered)
                        chkMustBeEntered.Checked = true;
                    else
                        chkMustBeEntered.Checked = false;

                    if (metaData.DefaultShow)
                        chkDefaultShow.Checked = true;
                    else
                        chkDefaultShow.Checked = false;
                }
            }
        }

        /// <summary>
        /// Shows an empty form with only the Add button. The list is re-rendered because its rows
        /// are dynamic literals that Page_Load does not rebuild on postback.
        /// </summary>
        private void btnNew_Click(object sender, System.EventArgs e)
        {
            lblNewEditTitle.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/NewHeading");

            pnlNewEdit.Visible = true;
            btnAdd.Visible = true;
            btnUpdate.Visible = false;
            btnDelete.Visible = false;
            tblValidationError.Visible = false;

            chkMustBeEntered.Checked = false;
            chkDefaultShow.Checked = false;

            dd_dataType.Enabled = true;
            // With id 0, no row gets the selected style unless an item has id 0.
            RenderMetaData(0);
            // MetadataID is 0 here unless view state holds an id, and that value decides which
            // types are offered.
            PopulateDataTypeBox();
            PopulateIptcKeysBox();
            // Selecting the first type and then validating keeps the checkbox consistent with the
            // rule of the type shown.
            dd_dataType.SelectedIndex = 0;
            ValidateDataType();
            txtMetaData.Text = "";
            txtMetaDataDesc.Text = "";
        }

        /// <summary>
        /// Creates an item through the same UpdateMetaData call that Update uses, passing id -1.
        /// The name must be non-empty (a whitespace-only name passes). A failed save shows the
        /// saving error, and an empty name shows the validation error.
        /// </summary>
        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            if (txtMetaData.Text.Length > 0)
            {
                ImageStoreNET.Classes.Data.MetaData metaData = new ImageStoreNET.Classes.Data.MetaData(
                    -1,
                    txtMetaData.Text,
                    txtMetaDataDesc.Text,
                    chkMustBeEntered.Checked,
                    chkDefaultShow.Checked,
                    SelectedMetaDataTypeId);

                // A non-numeric or blank value becomes 0, which is also the value of the empty
                // first IPTC item.
                metaData.IptcKeyID = StringUtil.ToInt32(ddIptcKeys.SelectedValue, 0);
                metaData.UseAsSystemAltText = chkUseAsAltText.Checked;

                // Save the new data                
                if (DataFactory.Instance.UpdateMetaData(metaData))
                {
                    // Redirecting to Request.Path drops the query string, so the page reloads as
                    // the plain list with no panel open.
                    Response.Redirect(Request.Path);
                }
                else
                {
                    tblValidationError.Visible = true;
                    txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorSaving") + "<br/>";
                }
            }
            else
            {
                tblValidationError.Visible = true;
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorValidating");
            }
        }

        /// <summary>
        /// Same as Add except that it sends the view-state id from MetadataID, so the stored item
        /// is overwritten rather than a new one created.
        /// </summary>
        private void btnUpdate_Click(object sender, System.EventArgs e)
        {
            if (txtMetaData.Text.Length > 0)
            {
                ImageStoreNET.Classes.Data.MetaData metaData = new ImageStoreNET.Classes.Data.MetaData(
                    MetadataID,
                    txtMetaData.Text,
                    txtMetaDataDesc.Text,
                    chkMustBeEntered.Checked,
                    chkDefaultShow.Checked,
                    SelectedMetaDataTypeId);

                metaData.IptcKeyID = StringUtil.ToInt32(ddIptcKeys.SelectedValue, 0);
                metaData.UseAsSystemAltText = chkUseAsAltText.Checked;

                // Save the new data
                if (DataFactory.Instance.UpdateMetaData(metaData))
                {
                    Response.Redirect(Request.Path);
                }
                else
                {
                    tblValidationError.Visible = true;
                    txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorSaving") + "<br/>";
                }
            }
            else
            {
                tblValidationError.Visible = true;
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorValidating");
            }
        }

        /// <summary>
        /// Checks usage again on the server, because the client-side disabled state can't be relied
        /// on. A used item is never deleted, and any exception from DeleteMetaData is swallowed and
        /// shown as the generic delete error.
        /// </summary>
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
            txtValidationError.Text = "";
            bool error = true;
            if (!DataFactory.Instance.IsMetaDataUsed(MetadataID))
            {
                try
                {
                    DataFactory.Instance.DeleteMetaData(MetadataID);
                    error = false;
                }
                catch
                {
                }
            }
            if (error)
            {
                txtValidationError.Text = TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/ErrorDeleting");
                tblValidationError.Visible = true;
            }
            else
            {
                Response.Redirect(Request.Path);
            }
        }

        /// <summary>
        /// Redirects to the bare path, discarding the form and returning to the list.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(Request.Path);
        }

        /// <summary>
        /// Re-applies the must-be-entered rule of the newly chosen type to the checkbox.
        /// </summary>
        private void dd_dataType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ValidateDataType();
        }

        /// <summary>
        /// Renders the metadata into the content
        /// </summary>
        private void RenderMetaData(int SelectedMetaDataID)
        {
            // The parameter shadows the SelectedMetaDataID property, so highlighting uses the
            // argument passed in, e.g. 0 from btnNew_Click.
            MetaDataList managedMetadataList = DataFactory.Instance.MetaData;            
            managedMetadataList.SortByName();

            // Clearing first keeps repeated calls within one request from duplicating rows.
            lblMetaData.Controls.Clear();

            // Render the processed metadata into the GUI
            foreach (ImageStoreNET.Classes.Data.MetaData metadata in managedMetadataList)
            {
                // The non-breaking space keeps the cell from collapsing when there is no key or
                // the key id isn't found.
                string iptcKeyName = "&nbsp;";
                if (metadata.IptcKeyID > 0)
                {
                    IptcKey iptcKey
                        = DataFactory.Instance.IptcKeys.GetById(metadata.IptcKeyID);
                    if (iptcKey != null)
                    {
                        iptcKeyName = iptcKey.Name;
                    }
                }
                // Each row navigates to this page with command=edit and the item's id, which
                // reopens it through Page_Load's edit branch.
                string markUpStr = "<tr class=\"" + (SelectedMetaDataID == metadata.MetaDataId
                    ? "IV-SelectedListingRow" : "IV-ListingRow")
                    + "\" style=\"cursor: hand;\" onmouseover=\"onMouseOver(this)\" onmouseout=\"onMouseOut(this)\" onclick=\"document.location.href='"
                    + Request.FilePath + "?command=edit&id=" + metadata.MetaDataId + "';\">";
                // Name, type and description are HTML-encoded; the IPTC key name is inserted as
                // is.
                markUpStr += "<td>" + Server.HtmlEncode(metadata.TranslatedName) + "</td>";
                markUpStr += "<td>" + Server.HtmlEncode(metadata.MetaDataType.TranslatedName) + "</td>";
                markUpStr += "<td>" + Server.HtmlEncode(metadata.Description) + "</td>";
                markUpStr += "<td>" + iptcKeyName + "</td>";
                markUpStr += "<td>" + (metadata.MustBeEntered ?
                    TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>";
                markUpStr += "<td>" + (metadata.DefaultShow ?
                    TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>";
                markUpStr += "<td>" + (metadata.UseAsSystemAltText ?
                    TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/Yes") : TranslateClass.Translate("/ImageStoreEPi/MetaDataAdmin/No")) + "</td>";
                // Adds a spacer row after each item; colspan=7 matches the seven cells of each
                // data row.
                markUpStr += "</tr>" + "<tr class=\"IV-ListingSpaceRow\"><td colspan=7 class=\"IV-ListingSpaceRow\"><img src=\"../Images/mty.gif\" height=\"1\"></td></tr>";
                lblMetaData.Controls.Add(new LiteralControl(markUpStr));
            }
        }

        private void PopulateDataTypeBox()
        {
            MetaDataTypeList list = new MetaDataTypeList();
            // The offered types depend on the id passed in, which is 0 when no id is stored in
            // view state.
            DataFactory.Instance.GetAvaliableMetaDataTypes(list, MetadataID);

            dd_dataType.DataSource = list;
            dd_dataType.DataTextField="TranslatedName";
            dd_dataType.DataValueField="MetaDataTypeId";
            dd_dataType.DataBind();
        }

        private void PopulateIptcKeysBox()
        {
            // Items are cleared before binding because the inserted blank item would otherwise
            // repeat on each call.
            ddIptcKeys.Items.Clear();
            ddIptcKeys.DataSource = DataFactory.Instance.IptcKeys;
            ddIptcKeys.DataTextField = "Name";
            ddIptcKeys.DataValueField = PARAMETER_ID;
            ddIptcKeys.DataBind();
            // Inserted after DataBind so the blank "0" entry sits at index 0 and means no IPTC
            // key.
            ddIptcKeys.Items.Insert(0, new ListItem("", "0"));
        }

        /// <summary>
        /// Maps the selected type's rule onto the checkbox. Default enables it and keeps its state,
        /// ForceDisabled unchecks and locks it, and ForceEnabled checks and locks it. Any other
        /// value leaves the checkbox unchanged.
        /// </summary>
        private void ValidateDataType()
        {
            int selectedMetaDataTypeId = int.Parse(dd_dataType.SelectedItem.Value);
            ImageStoreNET.Classes.Data.MetaDataType mdt
                = DataFactory.Instance.MetaDataTypeList.GetMetaDataTypeByMetaDataTypeId(selectedMetaDataTypeId);
            switch (mdt.MustBeEnteredRules)
            {
                case MustBeEnteredRules.Default:
                    chkMustBeEntered.Enabled = true;
                    break;
                case MustBeEnteredRules.ForceDisabled:
                    chkMustBeEntered.Enabled = false;
                    chkMustBeEntered.Checked = false;
                    break;
                case MustBeEnteredRules.ForceEnabled:
                    chkMustBeEntered.Enabled = false;
                    chkMustBeEntered.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Lists the objects using the selected item, up to the cap. For example, 20 users produce
        /// "(15 / 20)" and then the first 15 entries, each showing album name, bold default value
        /// and id. A null list leaves the cell hidden with nothing added.
        /// </summary>
        private void RenderMetadataUsage()
        {
            DataObjectList usingDataObjects = DataFactory.Instance.GetDataObjectsUsingMetaData(this.SelectedMetaData);
            cellMetadataUsage.Visible = usingDataObjects != null && usingDataObjects.Count > 0;

            if (usingDataObjects == null) return;
            if (usingDataObjects.Count > MAXNUM_METADATA_USAGE_DISPLAY)
            {
                // If there are more metadata usages then we limit to display, inform the user of
                // the truth.
                cellMetadataUsage.Controls.Add(new LiteralControl(
                    "(" + MAXNUM_METADATA_USAGE_DISPLAY + " / " + usingDataObjects.Count + ")<br><br>"));
            }

            for (int i = 0; i < MAXNUM_METADATA_USAGE_DISPLAY && i < usingDataObjects.Count; i++)
            {
                DataObject dataObject = usingDataObjects[i];
                cellMetadataUsage.Controls.Add(new LiteralControl(
                    "<nobr>" + Server.HtmlEncode(dataObject.TranslatedAlbumName)
                    + "<b> / " + Server.HtmlEncode(dataObject.MetaDataDefaultValue)
                    + "</b> (" + dataObject.Id + ")</nobr><br>"));
            }
        }

        private string _help2Url = null;

        protected string Help2Url
        {
            get
            {
                if (_help2Url == null)
                {
                    // Built once per request from HelpBaseUrl and then reused.
                    _help2Url = HelpBaseUrl + "FunctionHelp/MetadataAdmin.htm";
                }

                return _help2Url;
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Event handlers are wired before base.OnInit so that Page_Load is registered before the
        /// Load event fires.
        /// </summary>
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
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            this.dd_dataType.SelectedIndexChanged += new System.EventHandler(this.dd_dataType_SelectedIndexChanged);
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
