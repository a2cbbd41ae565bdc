/*
 * Base for search forms: reads search criteria from the request into lazily cached properties and
 * rebuilds them into a search.aspx query string. Each property parses its parameter on first read,
 * using a sentinel value or a checked flag to mark "not yet read". MetaDataSearchCondition scans
 * every request key for the metadata prefixes, checks date values, and builds copies of metadata
 * definitions that carry the search value and comparison. The IPTC properties turn per-key inputs
 * into an encoded option string, or parse such a string back into IptcKey objects. SearchQueryUrl
 * reads the properties and joins them into one URL.
 */
namespace ImageStoreNET.Edit
{
	#region Usings

	using System;
	using System.Linq;
	using System.Text.RegularExpressions;

	using Classes.Data;
	using Classes.Web.UI;

	using Se.AlteTec;

	#endregion

	/// <summary>
	/// Summary description for SearchBaseForm.
	/// </summary>
	public class SearchBaseForm : EditBaseForm
	{
        #region Fields (13) 

        /// <summary>
        /// None marks not yet read; CategorySearchCondition replaces it with Or, so the request is
        /// read only once.
        /// </summary>
        private SearchConditions _categorySearchCondition = SearchConditions.None;
        bool _metadataSearchConditionChecked = false;
        MetaDataList _metaDataSearchCondition;
        CategoryList _selectedCategories;
        /// <summary>
        /// int.MinValue marks not yet read; AlbumId stores 0 when the parameter is absent.
        /// </summary>
        int _albumID = int.MinValue;
        bool _advancedSearch = false;
        string _searchString;
        /// <summary>
        /// Invalid marks not yet read, and stays Invalid when the request lacks the parameter.
        /// </summary>
        ArchiveSearchOptions _archiveSearchOption = ArchiveSearchOptions.Invalid;
        bool _iptcOptionsChecked = false;
        string _iptcOptions = null;
        bool _iptcSearchChecked = false;
        IptcKeyList _iptcSearchList = null;
        bool _iptcOptionListChecked = false;
        IptcKeyList _iptcOptionList = null;		
        string _addedBy = null;
        AddedBySearchOptions _addedByOption = AddedBySearchOptions.Invalid;

        #endregion Fields 

        #region Properties (13)

        protected SearchConditions CategorySearchCondition
        {
            get
            {
                if (this._categorySearchCondition == SearchConditions.None)
                {
                    this._categorySearchCondition = ConstantStore.GetSearchCondition(this.Request[PARAMETER_CATEGORYSEARCHCONDITION]);
                    if(this._categorySearchCondition == SearchConditions.None)
                    {
                        this._categorySearchCondition = SearchConditions.Or;
                    }
                }
                return this._categorySearchCondition;
            }
        }

		/// <summary>
		/// Built once per control: the flag and the empty list are set before the scan. If an
		/// invalid date throws partway through, later reads return whatever was added before the
		/// throw.
		/// </summary>
		protected MetaDataList MetaDataSearchCondition
		{
			get
			{
			    if (!this._metadataSearchConditionChecked && this._metaDataSearchCondition == null)
			    {
			        this._metadataSearchConditionChecked = true;
			        this._metaDataSearchCondition = new MetaDataList();
			        string[] keys = this.Request.Params.AllKeys;
			        foreach (var key in keys)
			        {
			            if (key == null) continue;

			            string requestKey = key.Trim();
			            if (requestKey.Length <= 0) continue;

			            // For example, a key ending "_12" splits into parts whose last is "12";
			            // keys with no underscore are skipped.
			            string[] keyParts = requestKey.Split('_');
			            if (keyParts.Length <= 1) continue;

			            // The two date prefixes are tested before the plain value prefix, so a key
			            // matching more than one takes the first branch.
			            if(requestKey.StartsWith(PARAMETER_METADATADATE_MIN_VALUEKEY))
			            {
			                // A non-numeric last part gives 0, and that key is skipped.
			                int metadataDateId = StringUtil.ToInt32(keyParts[keyParts.Length - 1], 0);
			                if (metadataDateId > 0)
			                {
			                    string metadataValue = this.Request.Params[requestKey];

			                    // Check correct date format
			                    if (!string.IsNullOrEmpty(metadataValue) && metadataValue != Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormat"))
			                    {
			                        // Empty values and an unchanged format hint count as no
			                        // filter, so only user-entered dates reach the check.
			                        bool validDate = false;

			                        // Only the start of the value is matched against yyyy-MM-dd
			                        // with month 01–12 and day 01–31, e.g. "2021-07-15" passes and
			                        // "15.07.2021" fails.
			                        if (Regex.Match(metadataValue, "^(\\d{4})-(0[1-9]|1[0-2])-(0[1-9]|[12]\\d|3[01])").Success)
			                        {
			                            validDate = true;
			                        }

			                        if (!validDate)
			                        {
			                            // An invalid date aborts the whole read with an exception
			                            // whose message includes the entered text.
			                            throw new Exception(string.Format(Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormatError"), metadataValue));
			                        }
			                        
			                        MetaData searchMetadata = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metadataDateId);
			                        if (searchMetadata != null)
			                        {
			                            // A new MetaData copies the definition's fields, so
			                            // setting the search value and condition below leaves the
			                            // DataFactory definition unchanged.
			                            searchMetadata = new MetaData(searchMetadata.MetaDataId, searchMetadata.DataObjectId, searchMetadata.Name, searchMetadata.Description, searchMetadata.MustBeEntered, searchMetadata.DefaultShow, searchMetadata.MetaDataType.MetaDataTypeId);
			                            searchMetadata[null] = metadataValue;
                                        // The from date gets GreaterOrEqual and the to date gets
                                        // LesserOrEqual, so a filled pair forms an inclusive
                                        // range.
                                        searchMetadata.SearchCondition = SearchConditions.GreaterOrEqual;

			                            this._metaDataSearchCondition.Add(searchMetadata);
			                        }
			                    }
			                }

			            } else if(requestKey.StartsWith(PARAMETER_METADATADATE_MAX_VALUEKEY))
			            {
			                int metadataDateId = StringUtil.ToInt32(keyParts[keyParts.Length - 1], 0);
			                if (metadataDateId > 0)
			                {
			                    string metadataValue = this.Request.Params[requestKey];

			                    // Check correct date format
			                    if (!string.IsNullOrEmpty(metadataValue) && metadataValue != Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormat"))
			                    {
			                        bool validDate = false;

			                        if (Regex.Match(metadataValue, "^(\\d{4})-(0[1-9]|1[0-2])-(0[1-9]|[12]\\d|3[01])").Success)
			                        {
			                            validDate = true;
			                        }

			                        if (!validDate)
			                        {
			                            throw new Exception(string.Format(Translate("/ImageStoreEPi/EditImageStore/AdvancedSearch/DateFormatError"), metadataValue));
			                        }

			                        MetaData searchMetadata = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metadataDateId);
			                        if (searchMetadata != null)
			                        {
			                            searchMetadata = new MetaData(searchMetadata.MetaDataId, searchMetadata.DataObjectId, searchMetadata.Name, searchMetadata.Description, searchMetadata.MustBeEntered, searchMetadata.DefaultShow, searchMetadata.MetaDataType.MetaDataTypeId);
			                            searchMetadata[null] = metadataValue;
			                            searchMetadata.SearchCondition = SearchConditions.LesserOrEqual;

			                            this._metaDataSearchCondition.Add(searchMetadata);
			                        }
			                    }
			                }
			            } else if (requestKey.StartsWith(PARAMETER_METADATAVALUEKEY))
			            {
			                int metadataId = StringUtil.ToInt32(keyParts[keyParts.Length - 1], 0);
			                if (metadataId > 0)
			                {
			                    string metadataValue = this.Request.Params[requestKey];
			                    if (!string.IsNullOrEmpty(metadataValue))
			                    {
			                        MetaData searchMetadata = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId(metadataId);
			                        if (searchMetadata != null)
			                        {
			                            searchMetadata = new MetaData(searchMetadata.MetaDataId, searchMetadata.DataObjectId, searchMetadata.Name, searchMetadata.Description, searchMetadata.MustBeEntered, searchMetadata.DefaultShow, searchMetadata.MetaDataType.MetaDataTypeId);
			                            searchMetadata[null] = metadataValue;
			                            // An explicit condition parameter for this id wins;
			                            // otherwise text fields use Like and other types keep the
			                            // condition the constructor gave them.
			                            if (this.Request.Params[PARAMETER_METADATACONDITIONKEY + metadataId] != null)
			                            {
			                                searchMetadata.SearchCondition = ConstantStore.GetSearchCondition(this.Request.Params[PARAMETER_METADATACONDITIONKEY + metadataId]);							
			                            }
                                        else
                                        {
                                            if (searchMetadata.MetaDataType.ValueType == MetaDataTypeValueTypes.Text)
                                            {
                                                searchMetadata.SearchCondition = SearchConditions.Like;
                                            }
			                            }
			                            if (searchMetadata != null)
			                            {
			                                this._metaDataSearchCondition.Add(searchMetadata);
			                            }
			                        }
			                    }
			                }
			            }
			        }
			    }

			    return this._metaDataSearchCondition;
			}
		}

		/// <summary>
		/// Raw comma-separated ids go to CategoryList; while the parameter is absent this stays
		/// null and is re-checked on each read.
		/// </summary>
		protected CategoryList SelectedCategories
		{
			get
			{
				if(this._selectedCategories == null && this.Request[PARAMETER_SELECTEDCATEGORIES] != null)
				{
					this._selectedCategories = new CategoryList(this.Request[PARAMETER_SELECTEDCATEGORIES]);
				}

				return this._selectedCategories;
			}
		}

		protected int AlbumId
		{
			get
			{
				if(this._albumID == int.MinValue)
				{
					this._albumID = 0;
					if(this.Request[PARAMETER_ALBUMID]!= null)
					{
						// int.Parse throws on a non-numeric album id instead of falling back to 0.
						this._albumID = int.Parse(this.Request[PARAMETER_ALBUMID]);
					}
				}
				return this._albumID;
			}
			set
			{
				this._albumID = value;
			}
		}

        /// <summary>
        /// Once true it stays true; while false the request is checked again on every read.
        /// </summary>
        protected bool AdvancedSearch
		{
			get
			{
				if(!this._advancedSearch)
				{
					this.AdvancedSearch = this.Request[PARAMETER_ADVANCEDSEARCH]!= null;
				}
				return this._advancedSearch;
			}
			set
			{
				this._advancedSearch = value;
			}
		}

		protected string SearchString
		{
			get
			{
				// Caches through ??; an absent parameter stays null and is looked up again on each
				// read.
				return this._searchString??(this._searchString = this.Request[PARAMETER_SEARCHSTRING]);
			}
		}


		protected ArchiveSearchOptions ArchiveSearchOption
		{
			get
			{
				if(this._archiveSearchOption == ArchiveSearchOptions.Invalid)
				{
					if(this.Request["ArchiveSearchOption"] != null)
					{
						// A non-numeric value becomes 0 cast to ArchiveSearchOptions.
						this._archiveSearchOption = (ArchiveSearchOptions)StringUtil.ToInt32(this.Request["ArchiveSearchOption"], 0);
					}
				}

				return this._archiveSearchOption;
			}
		}

		/// <summary>
		/// Collects "id=value&amp;" for every IPTC key with non-blank input, e.g. keys 5 and 9 give
		/// "5=abc&amp;9=x&amp;". The whole string is URL-encoded as one value, then
		/// "&amp;IptcMatchOption=" and the encoded match option are appended. It is null when no
		/// key has a value.
		/// </summary>
		protected string IptcOptions
		{
			get
			{
				if(!this._iptcOptionsChecked)
				{
					this._iptcOptionsChecked = true;
					this._iptcOptions = "";
					IptcKeyList iptcKeys = DataFactory.Instance.IptcKeys;
					foreach(IptcKey iptcKey in iptcKeys)
					{
						string tmp = this.Request[PARAMETER_IPTCKEYVALUE+iptcKey.ID];
						if(tmp != null && tmp.Trim().Length > 0)
						{
							this._iptcOptions += iptcKey.ID + "=" + tmp + "&";
						}
					}
					if(this._iptcOptions.Length == 0)
					{
						this._iptcOptions = null;
					}
					else
					{
						this._iptcOptions = this.Server.UrlEncode(this._iptcOptions);
                        this._iptcOptions += "&IptcMatchOption=" + this.Server.UrlEncode(this.Request[PARAMETER_IPTCMATCHOPTION]);
					}
				}

				return this._iptcOptions;
			}
		}

		/// <summary>
		/// Sets SearchValue on the IptcKey objects held in DataFactory.Instance.IptcKeys itself,
		/// not on copies, and collects those with non-blank input.
		/// </summary>
		protected IptcKeyList IptcSearchList
		{
			get
			{
				if(!this._iptcSearchChecked)
				{
					this._iptcSearchList = new IptcKeyList();
					this._iptcSearchChecked = true;
					this._iptcSearchList.Clear();
					IptcKeyList iptcKeyList = DataFactory.Instance.IptcKeys;
					foreach (IptcKey iptcKey in iptcKeyList)
					{
						string keyValue = this.Request[PARAMETER_IPTCKEYVALUE+iptcKey.ID];
						if (keyValue != null && keyValue.Trim().Length > 0)
						{
							iptcKey.SearchValue = this.Request[PARAMETER_IPTCKEYVALUE+iptcKey.ID];
							this._iptcSearchList.Add(iptcKey);
						}
					}
				}

				return this._iptcSearchList;
			}
		}

		protected bool IptcMatchAll
		{
			get
			{
				// True only when the parameter is exactly "1"; anything else, including a missing
				// value, means false.
				return (this.Request[PARAMETER_IPTCMATCHOPTION] != null && this.Request[PARAMETER_IPTCMATCHOPTION].Equals("1"));
			}
		}

		/// <summary>
		/// Reverses IptcOptions: decodes the parameter, splits on '&amp;', skips empty pieces,
		/// builds an IptcKey from each piece and keeps those with a positive ID. It stays null when
		/// the parameter is missing or empty.
		/// </summary>
		protected IptcKeyList IptcOptionList
		{
			get
			{
				if(!this._iptcOptionListChecked)
				{
					this._iptcOptionListChecked = true;
					string iptcOptions = this.Request[PARAMETER_IPTCOPTIONS];
					if(!string.IsNullOrEmpty(iptcOptions))
					{
						this._iptcOptionList = new IptcKeyList();
						iptcOptions = this.Server.UrlDecode(iptcOptions);

						// Parse optionstring
						string[] keyValuePairs = iptcOptions.Split('&');
						foreach (IptcKey key in keyValuePairs.Where(new Func<string, bool>(t => !string.IsNullOrEmpty(t))).Select(new Func<string, IptcKey>(t => new IptcKey(t))).Where(new Func<IptcKey, bool>(key => key.ID > 0)))
						{
							this._iptcOptionList.Add(key);
						}
					}
				}

				return this._iptcOptionList;
			}
		}

		protected string AddedBy
		{
			get
			{
				if(this._addedBy == null)
				{
					this._addedBy = this.Request[PARAMETER_ADDEDBY];
					// Whitespace-only input counts as absent, so SearchQueryUrl leaves out both
					// added-by parameters.
					if(this._addedBy != null && this._addedBy.Trim().Length == 0)
					{
						this._addedBy = null;
					}
				}

				return this._addedBy;
			}
		}

		protected AddedBySearchOptions AddedByOption
		{
			get
			{
				if(this._addedByOption == AddedBySearchOptions.Invalid)
				{
					// A missing or non-numeric value gives 1.
					this._addedByOption = (AddedBySearchOptions)StringUtil.ToInt32(this.Request[PARAMETER_ADDEDBYOPTION], 1);

				}

				return this._addedByOption;
			}
		}

		protected string SearchQueryUrl
		{
			get
			{
				// Relative URL, e.g. "search.aspx?ApplicationMode=2&albumId=0" before the optional
				// parts are appended.
				string url = "search.aspx?ApplicationMode="+(int)this.ApplicationMode+"&albumId="+this.AlbumId;

				// MetaDataSearchCondition always returns a list, so this branch always adds the
				// metadata parameter data.
				if(this.MetaDataSearchCondition != null)
				{
					url += "&" + GetMetaDataParameterData(this.MetaDataSearchCondition);
				}

				if (this.SelectedCategories != null)
				{
					url += "&SelectedCategories=" + this.SelectedCategories.ToCSVString();
				}
				// The enum is appended by its name, e.g. "Or", and always appears in the URL.
				url += "&CategorySearchCondition=" + this.CategorySearchCondition;
		
				if(this.AdvancedSearch)
				{
					url += "&AdvancedSearch=true";
				}
				if(this.SearchString != null)
				{
					url += "&SearchString="+this.Server.UrlEncode(this.SearchString);
				}
				if(this.ArchiveSearchOption != ArchiveSearchOptions.Invalid)
				{
					url += "&ArchiveSearchOption="+(int)this.ArchiveSearchOption;
				}		
				if(this.IptcOptions != null)
				{
					// IptcOptions is already URL-encoded, so it is appended without another
					// encode.
					url += "&IptcOptions=" + this.IptcOptions;
				}

				if(this.AddedBy != null)
				{
					url += "&addedBy=" + this.Server.UrlEncode(this.AddedBy) + "&addedByOption=" + (int)this.AddedByOption;
				}

				return url;
			}
		}	

		#endregion Properties 
	}
}
