/*
 * Dialog page that lists users and groups for picking, filtered and sorted from posted request
 * values. On the first request nothing is bound. On postback, Page_Load shows the result panels
 * and calls DoBindings. DoBindings builds a list from DataFactory's security provider by sidType,
 * narrows it with each non-empty search field in turn, then sorts and binds the repeater. Several
 * request-derived properties cache their value in a private field on first read.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Controls;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Admin {
	public class DialogSelectUsersOrGroups : AdminBaseForm {
		protected System.Web.UI.WebControls.Repeater rptSearchResults;
		protected System.Web.UI.WebControls.Panel pnlSearchResults;
		protected System.Web.UI.WebControls.Panel pnlResultStepTop;
		protected System.Web.UI.WebControls.Panel pnlSearchResultComponents;
		protected System.Web.UI.WebControls.Panel pnlNoHits;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnSelect;

		#region Properties

		protected bool ShowFrameset {
			get {
				// Equals is ordinal and case-sensitive, so "True" or "TRUE" yields false.
				return Request["top"] != null && Request["top"].Equals("true");
			}
		}

		protected bool SelectGroups {
			get {
				// Only the exact lowercase "groups" gives true.
				return Request["type"] != null && Request["type"].Equals("groups");
			}
		}

		protected string Filter {
			get {
				return Request["filter"];
			}
		}

		private UserList _availableSids;

		/// <summary>
		/// Loads every identity on first read. Assigning null makes the next read load again.
		/// </summary>
		protected UserList AvailableSids {
			get {
				if (_availableSids == null) {
					_availableSids = DataFactory.Instance.ISecurity.GetAll();
				}
				return _availableSids;
			}
			set { _availableSids = value; }
		}

		private string _sIDType;

		/// <summary>
		/// Empty on the first request. On postback it is the raw "sidType" value, which stays null
		/// if the field is absent, so the request is read again on each access.
		/// </summary>
		protected string SIDType {
			get {
				if (_sIDType == null) {
					if (IsPostBack) {
						_sIDType = Request["sidType"];
					} else {
						_sIDType = string.Empty;
					}
				}
				return _sIDType;
			}
		}

		protected bool AnySearch {
			get {
				// True only on postback when at least one of the five search fields has text left
				// after trimming.
				if (IsPostBack) {
					if (Request["username"] != null && Request["username"].Trim().Length > 0) {
						return true;
					} else if (Request["firstname"] != null && Request["firstname"].Trim().Length > 0) {
						return true;
					} else if (Request["email"] != null && Request["email"].Trim().Length > 0) {
						return true;
					} else if (Request["lastname"] != null && Request["lastname"].Trim().Length > 0) {
						return true;
					} else if (Request["company"] != null && Request["company"].Trim().Length > 0) {
						return true;
					}
				}
				return false;
			}
		}

		protected string Username {
			// This and the four properties below return trimmed text or an empty string, never
			// null, so callers can test Length directly.
			get {
				if (Request["username"] != null) {
					return Request["username"].Trim();
				}
				return string.Empty;
			}
		}

		protected string Firstname {
			get {
				if (Request["firstname"] != null) {
					return Request["firstname"].Trim();
				}
				return string.Empty;
			}
		}

		protected string Email {
			get {
				if (Request["email"] != null) {
					return Request["email"].Trim();
				}
				return string.Empty;
			}
		}

		protected string Lastname {
			get {
				if (Request["lastname"] != null) {
					return Request["lastname"].Trim();
				}
				return string.Empty;
			}
		}

		protected string Company {
			get {
				if (Request["company"] != null) {
					return Request["company"].Trim();
				}
				return string.Empty;
			}
		}

		protected string SearchResultPanelClientID {
			get { return pnlSearchResults.ClientID; }
		}

		private string _sortBy;

		protected string SortBy {
			get {
				// The cached value is lowercased again on each read. Lowercasing lets "FirstName"
				// match the "firstname" case in DoBindings. A missing value becomes "name".
				if (_sortBy == null) {
					_sortBy = Request["sortBy"];
				}
				if (_sortBy == null) {
					_sortBy = "name";
				} else {
					_sortBy = _sortBy.ToLower();
				}
				return _sortBy;
			}
		}

		private bool _revertSortingChecked;
		private bool _revertSorting;

		protected bool RevertSorting {
			get {
				// Read once per request, and only the exact value "1" turns reversal on.
				if (!_revertSortingChecked) {
					_revertSortingChecked = true;
					_revertSorting = Request["revertSorting"] != null && Request["revertSorting"].Equals("1");
				}
				return _revertSorting;
			}
		}

		private bool _showDetailedSearch;
		protected bool ShowDetailedSearch {
			get { return _showDetailedSearch; }
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e) {
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected string EPiTranslate(string key) {
			// Prefixes the key with this dialog's translation path, e.g. "Title" is looked up as
			// "/ImageStoreEPi/SecurityAdmin/DialogSelectUsersOrGroups/Title".
			string retVal = TranslateClass.Translate("/ImageStoreEPi/SecurityAdmin/DialogSelectUsersOrGroups/" + key);
			return retVal;
		}

		private void Page_Load(object sender, System.EventArgs e) {
			if (IsPostBack) {
				// Panels are shown before binding because DoBindings hides them again when nothing
				// matches.
				pnlSearchResults.Visible = true;
				pnlSearchResultComponents.Visible = true;
				btnSelect.Visible = true;
				DoBindings();
			}
		}

		private void DoBindings() {
			// The list goes through three stages: choose identities by type, narrow by search
			// fields, then sort and bind. When the result is empty, it returns early and binds
			// nothing.
			SortableSidCollection sidListToBind = new SortableSidCollection();

			//Only select the certain type we want to show
			if (SIDType != null) {
				if (SIDType.Equals("all")) {
					// "all" adds every identity and the whole anonymous list, with no user or
					// group check.
					sidListToBind.Add(DataFactory.Instance.ISecurity.GetAll());
					//Add anonymous type
					UserList anonymous = DataFactory.Instance.ISecurity.GetAnonymousList();
					foreach (User anonymousUser in anonymous) {
						sidListToBind.Add(anonymousUser);
					}
				} else if (SIDType.Equals("users")) {
					sidListToBind.Add(DataFactory.Instance.ISecurity.GetAll(UserType.AnyUserSid));
					UserList anonymous = DataFactory.Instance.ISecurity.GetAnonymousList();
					foreach (User anonymousUser in anonymous) {
						if (anonymousUser.IsUser) {
							sidListToBind.Add(anonymousUser);
						}
					}
				} else {
					// Any value other than "all" or "users", including an empty string, selects
					// groups.
					sidListToBind.Add(DataFactory.Instance.ISecurity.GetAll(UserType.AnyGroupSid));
					UserList anonymous = DataFactory.Instance.ISecurity.GetAnonymousList();
					foreach (User anonymousUser in anonymous) {
						if (anonymousUser.IsGroup) {
							sidListToBind.Add(anonymousUser);
						}
					}
				}
			}
			

			// Each filter replaces the list with its own matches, so filled fields combine as AND.
			// Matching is a case-insensitive substring test via ToLower and IndexOf, e.g. username
			// "ad" keeps both "Admin" and "Readers".
			if (AnySearch) {
				//Search username
				if (Username.Length > 0) {
					UserList result = new UserList();
					string username = Username.ToLower();
					for (int i = 0; i < sidListToBind.Count; i++) {
						// The name filter checks groups as well as users, and skips entries whose
						// Name is null.
						if (sidListToBind[i].Name != null && sidListToBind[i].Name.ToLower().IndexOf(username) > -1) {
							result.Add(sidListToBind[i]);
						}
					}
					sidListToBind = new SortableSidCollection(result);
				}

				//Search firstname
				if (Firstname.Length > 0) {
					UserList result = new UserList();
					string firstname = Firstname.ToLower();
					foreach (User user in sidListToBind) {
						// This filter and the three below keep only entries with IsUser set.
						// Filling any of them therefore removes all groups from the result.
						if (user.IsUser) {
							User resultUser = user;
							if (resultUser != null && resultUser.FirstName != null && resultUser.FirstName.ToLower().IndexOf(firstname) > -1) {
								result.Add(resultUser);
							}
						} 
					}
					sidListToBind = new SortableSidCollection(result);
				}

				//Search lastname
				if (Lastname.Length > 0) {
					UserList result = new UserList();
					string lastname = Lastname.ToLower();
					foreach (User user in sidListToBind) {
						if (user.IsUser) {
							User resultUser = user;
							if (resultUser != null && resultUser.LastName != null && resultUser.LastName.ToLower().IndexOf(lastname) > -1) {
								result.Add(resultUser);
							}
						} 
					}
					sidListToBind = new SortableSidCollection(result);
				}

				//Search email
				if (Email.Length > 0) {
					UserList result = new UserList();
					string email = Email.ToLower();
					foreach (User user in sidListToBind) {
						if (user.IsUser) {
							User resultUser = user;
							if (resultUser != null && resultUser.Email != null && resultUser.Email.ToLower().IndexOf(email) > -1) {
								result.Add(resultUser);
							}
						}
					}
					sidListToBind = new SortableSidCollection(result);
				}

				//Search company
				if (Company.Length > 0) {
					UserList result = new UserList();
					string company = Company.ToLower();
					foreach (User user in sidListToBind) {
						if (user.IsUser) {
							User resultUser = user;
							if (resultUser != null && resultUser.Company != null && resultUser.Company.ToLower().IndexOf(company) > -1) {
								result.Add(resultUser);
							}
						}
					}
					sidListToBind = new SortableSidCollection(result);
				}
			}
			// An empty result shows only the no-hits panel and skips sorting and binding.
			if (sidListToBind.Count > 0) {
				btnSelect.Visible = true;
				pnlNoHits.Visible = false;
			} else {
				pnlNoHits.Visible = true;
				pnlSearchResults.Visible = false;
				pnlSearchResultComponents.Visible = false;
				btnSelect.Visible = false;
				return;
			}

			//Only sort if we are posting
			switch (SortBy) {
				case "firstname":
					sidListToBind.Sort(SidSortOptions.FirstName); break;
				case "lastname":
					sidListToBind.Sort(SidSortOptions.LastName ); break;
				case "email":
					sidListToBind.Sort(SidSortOptions.Email); break;
				case "company":
					sidListToBind.Sort(SidSortOptions.Company); break;
				default:		//just in case
					sidListToBind.Sort(SidSortOptions.Name); break;
			}

			if (RevertSorting) {
				// Reversing the sorted list gives descending order for the chosen field.
				sidListToBind.Reverse();
			}

			rptSearchResults.DataSource = sidListToBind;
			rptSearchResults.DataBind();
		}
	}
}
