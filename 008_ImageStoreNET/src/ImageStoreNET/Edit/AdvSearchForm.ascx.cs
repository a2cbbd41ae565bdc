/*
 * Builds the advanced search form: a category checkbox grid with an And/Or mode, one input per
 * metadata field of the selected album, a text input per IPTC key, and archive options that appear
 * only with archive read rights. On load it registers an Ajax service with the master page, then
 * renders categories, metadata and IPTC rows in that order. Inputs are pre-filled from the current
 * request through SearchBaseForm properties. Field names use the base form's parameter constants,
 * so the same base class can parse them back on the next request. Every input also carries
 * searchType and searchID attributes.
 */
namespace ImageStoreNET.Edit
{
	#region Usings

	using System;
	using System.Web.Services;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using ImageStoreNET.Classes;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes.Web.UI;

	using Se.AlteTec.Web.HTMLElements;

	using Translate=ImageStoreNET.Classes.Web.UI.Translate;

	#endregion


	/// <summary>
	/// Summary description for AdvSearchForm.
	/// </summary>
	public class AdvSearchForm : SearchBaseForm
	{
        #region Fields (16)

        protected Panel pnlMetaData;
        protected Panel pnlCategories;
        protected Panel pnlIpct;
        protected PlaceHolder plhIptcFields;
        protected PlaceHolder plhArchiveOptions;
        protected HtmlInputRadioButton rdoCategoryAnd;
        protected HtmlInputRadioButton rdoCategoryOr;

        /// <summary>
        /// Zero until first read; the property below treats any value under 1 as not yet loaded.
        /// </summary>
        int _numberOfCategoryCollumnsInAdvancedSearch;
        string _imagePath;
        string _helpUrl;
        /// <summary>
        /// int.MinValue marks that the album id has not yet been read from the request.
        /// </summary>
        int _selectedAlbumID = int.MinValue;

        protected Translate Translate1;
        protected Translate Translate3;
        protected Translate Translate2;

        Album _selectedAlbum;

        #endregion Fields 

        #region Properties (8)


        /// <summary>
        /// Returns the cached column count if it is positive, otherwise the DataFactory setting,
        /// otherwise 3. A stored value of 0 or -2 therefore yields 3, and a valid setting is
        /// fetched only once per control.
        /// </summary>
        int NumberOfCategoryCollumnsInAdvancedSearch
        {
            get
            {
                if (this._numberOfCategoryCollumnsInAdvancedSearch < 1)
                {
                    this._numberOfCategoryCollumnsInAdvancedSearch = DataFactory.Instance.NumberOfCategoryCollumnsInAdvancedSearch;
                    if (this._numberOfCategoryCollumnsInAdvancedSearch < 1)
                    {
                        this._numberOfCategoryCollumnsInAdvancedSearch = 3; //Fallback, if this value in database is invalid
                    }
                }
                return this._numberOfCategoryCollumnsInAdvancedSearch;
            }
        }

        /// <summary>
        /// Gives markup the base form's request parameter name for the IPTC match option.
        /// </summary>
        protected static string IptcMatchOption
        {
            get
            {
                return PARAMETER_IPTCMATCHOPTION;
            }
        }

        protected string ImagePath
        {
            get
            {
                if (this._imagePath == null)
                {
                    // Plain concatenation, so a slash separates the parts only if
                    // ImageVaultVirtualPath already ends with one.
                    this._imagePath = this.ImageVaultVirtualPath + "Images/AdvancedSearch/";
                }
                return this._imagePath;
            }
        }

        protected string HelpUrl
        {
            get
            {
                if (this._helpUrl == null)
                {
                    this._helpUrl = this.HelpBaseUrl + "FunctionHelp/AdvancedSearch.htm";
                }
                return this._helpUrl;
            }
        }

        /// <summary>
        /// The value 1 is also what SearchBaseForm.AddedByOption falls back to when the request
        /// gives no usable number.
        /// </summary>
        protected static int AddedBySearchOptionMatchEachWordOptionValue
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Markup can emit these numbers as option values, which AddedByOption later casts back to
        /// AddedBySearchOptions.
        /// </summary>
        protected static int AddedBySearchOptionMatchExactFraseOptionValue
        {
            get
            {
                return 2;
            }
        }



        /// <summary>
        /// Looks up SelectedAlbumID in the root album's index, but only for positive ids. If there
        /// is no id or no match, it returns new Album("", 0) instead, so the result is never null;
        /// either way it is cached for later reads.
        /// </summary>
        protected Album SelectedAlbum
        {
            get
            {
                if (this._selectedAlbum == null)
                {
                    if (this.SelectedAlbumID > 0)
                    {
                        this._selectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum(this.SelectedAlbumID);
                    }
                    if (this._selectedAlbum == null)
                    {
                        this._selectedAlbum = new Album("", 0);
                    }
                }

                return this._selectedAlbum;
            }

        }

        /// <summary>
        /// Read once from the request; a missing or non-numeric value becomes 0, which
        /// SelectedAlbum treats as no album.
        /// </summary>
        int SelectedAlbumID
        {
            get
            {
                if (this._selectedAlbumID == int.MinValue)
                {
                    this._selectedAlbumID = this.Request[SearchBaseForm.PARAMETER_ALBUMID] != null ? Se.AlteTec.StringUtil.ToInt(this.Request[SearchBaseForm.PARAMETER_ALBUMID], 0) : 0;
                }

                return this._selectedAlbumID;
            }
        }

        #endregion Properties 

        #region Event Handlers (2)


        void Page_Load(object sender, System.EventArgs e)
        {
            // The Ajax service is registered only when the page's master derives from
            // IVMasterBase; other masters skip it.
            ImageStoreNET.MasterPages.IVMasterBase imageVaultMasterPage = Page.Master as ImageStoreNET.MasterPages.IVMasterBase;
            if (imageVaultMasterPage != null)
            {
                imageVaultMasterPage.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/AjaxImageService.asmx");
            }

            // Makes sure the markup-declared panels and placeholders exist before the render
            // methods fill them.
            EnsureChildControls();

            this.RenderCategories(DataFactory.Instance.Categories);

            this.RenderMetaData();

            // With no IPTC keys defined, the whole IPTC section is hidden and nothing is rendered
            // into it.
            if (DataFactory.Instance.IptcKeys.Count > 0)
            {
                this.plhIptcFields.Visible = true;
                this.RenderIptc();
            }
            else
            {
                this.plhIptcFields.Visible = false;
            }

            // Archive options appear only when the current user's effective ArchiveAlbumRead
            // rights value is positive.
            this.plhArchiveOptions.Visible = (DataFactory.Instance.GetEffectiveRights(RightsType.ArchiveAlbumRead, this.CurrentUser).Value > 0);
        }

        #endregion Event Handlers 

        #region CLS Overrides (2)


        /// <summary>
        /// InitializeComponent runs first, so the ID "Search" and the Page_Load handler are in
        /// place before base initialisation.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        #endregion CLS Overrides 

        #region Methods (5)

        // Private Methods (5) 

        private void InitializeComponent()
        {
            this.ID = "Search";
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Writes an HTML table into pnlMetaData with one row per metadata field of the selected
        /// album, and HTML-encodes the field names. Date fields get from/to text inputs that show
        /// the translated format hint. Every other field gets a single text input, pre-filled with
        /// the value the request searched for last time.
        /// </summary>
        void RenderMetaData()
        {
            // Clearing first keeps a second call from stacking another table under the first.
            this.pnlMetaData.Controls.Clear();
            MetaDataList metaData = new MetaDataList();

            DataFactory.Instance.GetMetaDataForAlbum(this.SelectedAlbumID, metaData);

            this.pnlMetaData.Controls.Add(new LiteralControl("<table>"));
            foreach (MetaData data in metaData)
            {
                // Null when the current request held no condition for this metadata id; the match
                // is by id only.
                MetaData conditionData = this.MetaDataSearchCondition.GetMetaDataByMetaDataId(data.MetaDataId);

                this.pnlMetaData.Controls.Add(new LiteralControl("<tr><td><b>" + Server.HtmlEncode(data.TranslatedName) + "</b></td><td>"));
                switch(data.MetaDataType.ValueType)
                {
                    case MetaDataTypeValueTypes.Date:
                        MeridiumHTMLInput fromDate = new MeridiumHTMLInput(InputTypes.Text);
                        MeridiumHTMLInput toDate = new MeridiumHTMLInput(InputTypes.Text);
                        // Names are a prefix plus the id; SearchBaseForm.MetaDataSearchCondition
                        // recovers the id from the text after the last underscore of the name.
                        fromDate.Name = SearchBaseForm.PARAMETER_METADATADATE_MIN_VALUEKEY + data.MetaDataId;
						// Date inputs always start with the format hint rather than an earlier
						// value; the base form treats an unchanged hint as an empty field.
						fromDate.Value = Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormat");
                        fromDate.Attributes.Add("searchType", "metadata");
                        fromDate.Attributes.Add("searchid", data.MetaDataId.ToString());
            
                        toDate.Name = SearchBaseForm.PARAMETER_METADATADATE_MAX_VALUEKEY + data.MetaDataId;
                        toDate.Value = Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormat");
                        toDate.Attributes.Add("searchType", "metadata");
                        // The ".5" suffix gives the "to" input a different searchid than the
                        // "from" input of the same field, e.g. 7 and 7.5.
                        toDate.Attributes.Add("searchid", data.MetaDataId.ToString() + ".5");

                        pnlMetaData.Controls.Add(new LiteralControl("From:&nbsp;"));
                        pnlMetaData.Controls.Add(new LiteralControl(fromDate.Tag));
                        pnlMetaData.Controls.Add(new LiteralControl("&nbsp;To:&nbsp;"));
                        pnlMetaData.Controls.Add(new LiteralControl(toDate.Tag));	    
                        break;
                    default:
                        MeridiumHTMLInput input = new MeridiumHTMLInput(InputTypes.Text);
                        input.Name = SearchBaseForm.PARAMETER_METADATAVALUEKEY + data.MetaDataId;
                        input.Attributes.Add("searchType", "metadata");
                        input.Attributes.Add("searchid", data.MetaDataId.ToString());
                        if (conditionData != null)
                        {
                            input.Value = conditionData.Value;
                        }
                        // Any exception from building the tag is swallowed, leaving that cell
                        // empty while the row still closes.
                        try
                        {
                            this.pnlMetaData.Controls.Add(new LiteralControl(input.Tag));
                        }
                        catch
                        {
                        }
                        break;
                }

                this.pnlMetaData.Controls.Add(new LiteralControl("</td></tr>"));
            }

            this.pnlMetaData.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Builds the category section: sets both mode radios, sorts the categories by translated
        /// name, then lays them out in rows of NumberOfCategoryCollumnsInAdvancedSearch columns.
        /// Each column pairs a checkbox cell with a label cell, and the checkboxes are pre-checked
        /// from SelectedCategories.
        /// </summary>
        void RenderCategories(CategoryList categories)
        {
            SearchConditions categorySearchCondition = this.CategorySearchCondition;
            HtmlTable tmpCategoryOptionTable = new HtmlTable();
            tmpCategoryOptionTable.Width = "492";
            HtmlTableRow categoryRow = new HtmlTableRow();

            HtmlTableCell boldTextCell = new HtmlTableCell();
            boldTextCell.VAlign = "top";
            boldTextCell.Width = "1";
            boldTextCell.InnerHtml = "<nobr><b>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/CategorySearchMode") + ":</b></nobr>";
            categoryRow.Cells.Add(boldTextCell);

            HtmlTableCell tmpOrAndTableCell = new HtmlTableCell();
            tmpOrAndTableCell.VAlign = "top";

            // Both radios share one name, so the form posts a single choice; the checked one
            // follows CategorySearchCondition, which falls back to Or.
            this.rdoCategoryOr.Checked = (categorySearchCondition == SearchConditions.Or);
            this.rdoCategoryOr.Name = SearchBaseForm.PARAMETER_CATEGORYSEARCHCONDITION;
            this.rdoCategoryOr.Attributes.Add("searchType", "categorycondition");
            this.rdoCategoryOr.Attributes.Add("searchID", "or");
            this.rdoCategoryAnd.Checked = (categorySearchCondition == SearchConditions.And);
            this.rdoCategoryAnd.Name = SearchBaseForm.PARAMETER_CATEGORYSEARCHCONDITION;
            this.rdoCategoryAnd.Attributes.Add("searchType", "categorycondition");
            this.rdoCategoryAnd.Attributes.Add("searchID", "and");


            categories.SortByTranslatedName();
            categoryRow = new HtmlTableRow();
            HtmlTableCell maxWidthCell = new HtmlTableCell();
            maxWidthCell.ColSpan = 2;

            HtmlTable tmpTable = new HtmlTable();
            tmpTable.CellSpacing = 0;
            tmpTable.Width = "100%";
            bool evenRow = true;


            // The outer loop never increments i; the inner loop advances i together with j, so
            // each pass fills one row. For example, 7 categories in 3 columns give rows of 3, 3
            // and 1.
            for (int i = 0; i < categories.Count;)
            {
                HtmlTableRow tmpRow = new HtmlTableRow();
                for (int j = 0; i < categories.Count && j < this.NumberOfCategoryCollumnsInAdvancedSearch; j++, i++)
                {
                    HtmlTableCell checkboxCell = new HtmlTableCell();
                    checkboxCell.Width = "1";
                    // evenRow flips after every category, not every row, so with 3 columns
                    // categories 0, 2, 4 and 6 are the shaded ones.
                    if (evenRow)
                    {
                        checkboxCell.Attributes.Add("class", "ImageDetailListEvenRow");  
                    }
                    MeridiumHTMLInput catInput = new MeridiumHTMLInput(InputTypes.CheckBox);
                    // All checkboxes share one name, so the checked ids arrive as a single
                    // parameter that Request joins with commas; SearchBaseForm passes that string
                    // to CategoryList.
                    catInput.Name = SearchBaseForm.PARAMETER_SELECTEDCATEGORIES;
                    catInput.Value = categories[i].Id + "";
                    catInput.Checked = (SelectedCategories != null && SelectedCategories.GetCategoryById(categories[i].Id) != null);
                    catInput.Attributes.Add("searchType", "category");
                    catInput.Attributes.Add("searchID", categories[i].Id.ToString());


                    checkboxCell.Controls.Add(catInput.ToControl());

                    tmpRow.Cells.Add(checkboxCell);

                    HtmlTableCell titleCell = new HtmlTableCell();
                    // For example, 3 columns give Math.Round(33.33) = 33, so each label cell gets
                    // width "33%".
                    titleCell.Width = Math.Round(100.0/this.NumberOfCategoryCollumnsInAdvancedSearch) + "%";
                    if (evenRow)
                    {
                        titleCell.Attributes.Add("class", "ImageDetailListEvenRow"); 
                    }

                    titleCell.InnerHtml = "<nobr>" + Server.HtmlEncode(categories[i].TranslatedName) + "</nobr>";

                    tmpRow.Cells.Add(titleCell);
                    evenRow = !evenRow;

                }
                tmpTable.Rows.Add(tmpRow);
            }

            maxWidthCell.Controls.Add(tmpTable);
            categoryRow.Cells.Add(maxWidthCell);
            tmpCategoryOptionTable.Rows.Add(categoryRow);

            tmpCategoryOptionTable.Rows.Add(categoryRow);

            this.pnlCategories.Controls.Add(tmpCategoryOptionTable);
        }

        /// <summary>
        /// Writes a two-column table into pnlIpct with one text input per IPTC key, named by the
        /// key id and tagged with searchType "iptc". These inputs are not pre-filled from the
        /// request.
        /// </summary>
        void RenderIptc()
        {
            this.pnlIpct.Controls.Clear();
            IptcKeyList iptcKeyList = DataFactory.Instance.IptcKeys;
			
            this.pnlIpct.Controls.Add(new LiteralControl("<table border=\"0\">"+Environment.NewLine));
            foreach (IptcKey key in iptcKeyList)
            {
                this.pnlIpct.Controls.Add(new LiteralControl("<tr><td><b>"+key.Name+"</b></td><td><input type=\"text\" searchType=\"iptc\" searchID=\""+key.ID+"\" name=\"IptcKeyValue" + key.ID + "\"></td></tr>"+Environment.NewLine));	
            }

            this.pnlIpct.Controls.Add(new LiteralControl("</table>"));
        }

        #endregion Methods 
	}
}
