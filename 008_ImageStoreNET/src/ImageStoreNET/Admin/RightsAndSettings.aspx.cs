/*
 * Admin page for viewing and editing the access rights of one album, chosen by AlbumId. On the
 * first GET, Page_Load writes an HTML table into lblSecuritySettings with one row per identity.
 * For the special albums -1, -2 and -3, the columns come from AvailableRights and each checkbox
 * value is a RightsId. For other albums, five fixed columns hold the bit values 1, 2, 4, 8 and 16,
 * tested against an integer mask. Every button handler rebuilds an AlbumRightsList from the posted
 * checkbox names through GetPostedRights, hands it to DataFactory, raises a Security cache
 * notification, and then redirects to the same URL so the next GET rebuilds the table from stored
 * data.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using EPiServer.DataAbstraction;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using Se.AlteTec;
using ImageStoreNET.Classes.Web.UI;

namespace ImageStoreNET.Admin
{
    public class RightsAndSettings : AdminBaseForm
    {
        protected System.Web.UI.WebControls.Panel SecurityPanel;
        protected System.Web.UI.WebControls.Label lblSecuritySettings;
        protected System.Web.UI.WebControls.DropDownList dlstGroups;
        protected System.Web.UI.WebControls.DropDownList dlstUsers;
        protected System.Web.UI.WebControls.Button btnSaveButton;
        protected System.Web.UI.WebControls.Button btnSaveRecursiveButton;
        protected System.Web.UI.WebControls.Button btnAddRecursiveButton;
        protected System.Web.UI.WebControls.Button btnRemoveRecursiveButton;
        protected System.Web.UI.WebControls.Button btnAddGroupButton;
        protected System.Web.UI.WebControls.Button btnAddUserButton;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate5;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate6;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate7;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate8;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate9;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate10;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate11;
        protected ImageStoreNET.Classes.Web.UI.Translate Translate12;
        protected System.Web.UI.WebControls.Label la_albumName;
        protected System.Web.UI.WebControls.Label la_albumTitle;
        /// <summary>
        /// Lazily filled caches for the properties below; null means the value has not yet been
        /// computed on this page instance.
        /// </summary>
        private string _albumName = null;
        private string _albumTitle = null;
        private string _help2Url = null;
        /// <summary>
        /// Holds the right values that the page's client script works with; the getter turns null
        /// into an empty array, so readers never get null.
        /// </summary>
        private string[] _rightsForClientScript = null;
        private string _buttonClearTranslated = null;

        /// <summary>
        /// The three negative ids get fixed translated names; any other id reads SelectedAlbum,
        /// which Page_Load only does after checking that the album exists.
        /// </summary>
        protected string AlbumName
        {
            get
            {
                if ( _albumName == null )
                {
                    switch ( AlbumId )
                    {
                        case -1: _albumName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/UploadAlbum" ); break;
                        case -2: _albumName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ArchiveAlbum" ); break;
                        case -3: _albumName = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/Menu/ShoppingAlbum" ); break;
                        default:
                            _albumName = SelectedAlbum.AlbumTranslatedPath;
                            break;                                
                    }
                }

                return _albumName;
            }
        }

        protected string AlbumTitle
        {
            get
            {
                if (_albumTitle == null)
                {
                    _albumTitle = TranslateClass.Translate("/ImageStoreEPi/AlbumsAdmin/AlbumTitle");
                }

                return _albumTitle;
            }
        }

        /// <summary>
        /// Prefixes written into each checkbox name, for example type=User:SID=5:EID=5.
        /// GetPostedRights treats a type that uppercases to USER as a user and any other type as a
        /// group.
        /// </summary>
        private const string GROUP_IDENTIFIER = "Group:";
        private const string USER_IDENTIFIER = "User:";

        public string[] RightsForClientScript
        {
            get
            {
                if ( _rightsForClientScript == null )
                {
                    _rightsForClientScript = new string[0];
                }
                return _rightsForClientScript;
            }
            set
            {
                _rightsForClientScript = value;
            }
        }

        /// <summary>
        /// HTML-encoded once because it is placed inside a value attribute of hand-built markup.
        /// </summary>
        protected string ButtonClearTranslated
        {
            get
            {
                if ( _buttonClearTranslated == null )
                {
                    _buttonClearTranslated = Server.HtmlEncode( TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/ClearRightsButton" ) );
                }

                return _buttonClearTranslated;
            }
        }

        /// <summary>
        /// Help page address under HelpBaseUrl, built once per page instance.
        /// </summary>
        protected string Help2Url
        {
            get
            {
                if ( _help2Url == null )
                {
                    _help2Url = HelpBaseUrl + "FunctionHelp/AlbumRights.htm";
                }
                return _help2Url;
            }
        }

        /// <summary>
        /// The table is built only when the request is not a postback. Button clicks post back and
        /// then redirect, so the following GET builds the table again. Button captions and
        /// recursive-button visibility are set on every request.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // An unknown regular album hides the whole panel. The special ids are exempt
                // because they have no SelectedAlbum.
                if ( SelectedAlbum == null && 
                     AlbumId != -1 &&
                     AlbumId != -2 &&
                     AlbumId != -3)
                {
                    SecurityPanel.Visible = false;
                }
                else
                {
                    la_albumTitle.Text = Server.HtmlEncode( AlbumTitle );
                    la_albumName.Text = Server.HtmlEncode( AlbumName );

                    SecurityPanel.Visible = true;


                    // Cleared first because every row below is appended with +=.
                    lblSecuritySettings.Text = "";

                    // The five header controls for the right columns. All are shown first, and
                    // later hidden or relabelled depending on the album kind.
                    Translate[] columns = new Translate[] { Translate8, Translate9, Translate10, Translate11, Translate12 };
                    for ( int i = 0; i < columns.Length; i++ )
                    {
                        columns[ i ].Visible = true;
                    }

                    // Negative ids are the special albums, whose rights are a list of typed Rights
                    // entries rather than a bit mask.
                    if (AlbumId < 0)
                    {
                        AlbumRightsList security = DataFactory.Instance.GetAlbumRights(AlbumId);

                        RightsList rights = security.AvailableRights;
                        
                        // The RightsId values as strings for the client script. For example,
                        // available rights with ids 3 and 7 give {"3","7"}.
                        string[] rifs = new string[ rights.Count ];
                        for ( int i = 0; i < rights.Count; i++ )
                        {
                            rifs[ i ] = "" + rights[ i ].RightsId;
                        }
                        
                        RightsForClientScript = rifs;
                        
                        

                        if (rights != null)
                        {
                            // Headers follow AvailableRights by position. With three available
                            // rights, columns 0 to 2 get the right names and columns 3 and 4 are
                            // hidden.
                            for (int i = 0; i < columns.Length; i++ )
                            {
                                if ( i < rights.Count )
                                {
                                    columns[ i ].Text = rights[ i ].Name;
                                    columns[ i ].Visible = true;
                                }
                                else
                                {
                                    columns[ i ].Visible = false;
                                }
                            }
                        }


                        // Entries without an Identity get no row, because the row needs
                        // Identity.Name.
                        for (int i = 0; i < security.Count; i++)
                        {
                            if ( security[i].Identity == null )
                            {
                                continue;
                            }

                            lblSecuritySettings.Text += "<tr>";

                            // The row icon depends on whether the entry is a user or a group.
                            lblSecuritySettings.Text += "<td><img src=\"../../util/images/" + ((security[i].IsUser) ? "SIDTypeNTUser" : "SIDTypeLocalGroup") + ".gif\"></td>\n";
                            lblSecuritySettings.Text += "<td>" + Server.HtmlEncode( security[ i ].Identity.Name ) + "</td>\n";

                            string sidType = security[i].IsUser ? USER_IDENTIFIER : GROUP_IDENTIFIER;

                            // One checkbox per available right. It is ticked when the entry's
                            // RightsList holds a right of the same RightsType, and its value is
                            // that right's RightsId. All boxes in a row share one name, so the
                            // browser posts every ticked id under a single key.
                            for ( int j = 0; j < rights.Count; j++ )
                            {
                                Rights rig = security[i].RightsList.GetRightsByRightsType(rights[ j ].RightsType);
                            
                                lblSecuritySettings.Text += 
                                     "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                    security[i].SID +
                                    ":EID=" + 
                                    security[i].SID + "\"" + 
                                    " eid=\"" + security[i].SID + "\"" +
                                    " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                    " value=\"" + rights[ j ].RightsId + "\"" +
                                    ((rig != null) ? " checked" : "") + ">" + 
                                    "</TD>\n";
                            }

                            // The clear button is handled only in the browser by clearRow; it
                            // causes no postback.
                            lblSecuritySettings.Text += 
                                 "<td align=\"middle\"><input type=\"button\" value=\"" + ButtonClearTranslated + "\" onclick=\"clearRow( this )\"></td>\n";

                            lblSecuritySettings.Text += "</tr>";
                        }
                        
                    }
                    else
                    {
                        // Regular albums use four fixed header texts; Translate12 keeps whatever
                        // text it already has.
                        Translate8.Text = "/ImageStoreEPi/SecurityAdmin/SecurityReadCol";
                        Translate9.Text = "/ImageStoreEPi/SecurityAdmin/SecurityCreateCol";
                        Translate10.Text = "/ImageStoreEPi/SecurityAdmin/SecurityChangeCol";
                        Translate11.Text = "/ImageStoreEPi/SecurityAdmin/SecurityEraseCol";

                        // Bit values in the same order as the five checkbox columns written for
                        // each row below.
                        RightsForClientScript = new string[]
                            {
                                "1",
                                "2",
                                "4",
                                "8",
                                "16"
                            };


                        AlbumRightsList security = DataFactory.Instance.GetAlbumRights(AlbumId);

                        

                        // Unlike the special-album branch, a null rights list is tolerated here
                        // and produces no rows.
                        for (int i = 0; (security != null) && i < security.Count; i++)
                        {
                            if ( security[i].Identity == null )
                            {
                                continue;
                            }

                            // Integer bit mask of granted rights. For example, rigVal 5 (1 | 4)
                            // ticks the first and third boxes.
                            int rigVal = security[i].Rights;
                            string sidType = security[i].IsUser ? USER_IDENTIFIER : GROUP_IDENTIFIER;

                            lblSecuritySettings.Text += "<tr>";

                            lblSecuritySettings.Text += "<td><img src=\"../../util/images/" + ((security[i].IsUser) ? "SIDTypeNTUser" : "SIDTypeLocalGroup") + ".gif\"></td>\n";
                            lblSecuritySettings.Text += "<td>" + Server.HtmlEncode( security[ i ].Identity.Name ) + "</td>\n";

                            // The five checkboxes differ only in their value and in the bit they
                            // test. They share one name so that GetPostedRights can OR the posted
                            // values back into a mask.
                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                security[i].SID + ":EID=" + 
                                security[i].SID + "\"" + 
                                " value=\"1\" eid=\"" + security[i].SID + "\"" +
                                " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                ((rigVal & 1) > 0 ? " checked" : "") + "></td>\n";

                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                security[i].SID + ":EID=" + 
                                security[i].SID + "\"" + 
                                " value=\"2\" eid=\"" + security[i].SID + "\"" +
                                " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                ((rigVal & 2) > 0 ? " checked" : "") + "></td>\n";

                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                security[i].SID + ":EID=" + 
                                security[i].SID + "\"" + 
                                " value=\"4\" eid=\"" + security[i].SID + "\"" +
                                " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                ((rigVal & 4) > 0 ? " checked" : "") + "></td>\n";

                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                security[i].SID + ":EID=" + 
                                security[i].SID + "\"" + 
                                " value=\"8\" eid=\"" + security[i].SID + "\"" +
                                " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                ((rigVal & 8) > 0 ? " checked" : "") + "></td>\n";

                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"checkbox\" name=\"type=" + sidType + "SID=" + 
                                security[i].SID + ":EID=" + 
                                security[i].SID + "\"" + 
                                " value=\"16\" eid=\"" + security[i].SID + "\"" +
                                " sidType=\"" + (security[i].IsUser ? "U" : "G") + "\"" +
                                ((rigVal & 16) > 0 ? " checked" : "") + "></td>\n";

                            lblSecuritySettings.Text += 
                                "<td align=\"middle\"><input type=\"button\" value=\"" + ButtonClearTranslated + "\" onclick=\"clearRow( this )\"></td>\n";


                            lblSecuritySettings.Text += "</TR>";
                        }
                    }
                }

                // With no rows written, a single message row spanning four columns is shown
                // instead.
                if (lblSecuritySettings.Text.Length == 0)
                {
                    lblSecuritySettings.Text += "<tr><td colspan=\"4\">" + 
                        TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/NoSettings" ) + "</td></tr>";
                }
            }

            btnAddGroupButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/AddGroupButton" );
            btnAddUserButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/AddUserButton" );
            btnSaveButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/SaveButton" );
            btnSaveRecursiveButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/SaveRecursiveButton" );
            btnAddRecursiveButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/AddRecursiveButton" );
            btnRemoveRecursiveButton.Text = TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/RemoveRecursiveButton" );

            // Recursive save, add and remove are offered only for regular albums, not for the
            // special negative ids.
            if ( AlbumId < 0 )
            {
                btnAddRecursiveButton.Visible = false;
                btnRemoveRecursiveButton.Visible = false;
                btnSaveRecursiveButton.Visible = false;
            }
            else
            {
                btnAddRecursiveButton.Visible = true;
                btnRemoveRecursiveButton.Visible = true;
                btnSaveRecursiveButton.Visible = true;
            }
        }

        /// <summary>
        /// Saves the grid without recursion and removes rights that are not ticked. The redirect
        /// turns the postback into a fresh GET.
        /// </summary>
        private void btnSaveButton_Click(object sender, System.EventArgs e)
        {
            SaveSecuritySetting();
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }

        /// <summary>
        /// Saves the current ticks first so they are not lost. Only for special albums is the
        /// selected group then added through AddGroupToRightsType; for regular albums the click
        /// only saves.
        /// </summary>
        private void btnAddGroupButton_Click(object sender, System.EventArgs e)
        {
            SaveSecuritySetting();
            if (AlbumId < 0)
            {
                DataFactory.Instance.AddGroupToRightsType(dlstGroups.SelectedItem.Text, AlbumId);
            }
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }

        /// <summary>
        /// Same pattern as the group button, using the selected user and AddUserToRightsType.
        /// </summary>
        private void btnAddUserButton_Click(object sender, System.EventArgs e)
        {
            SaveSecuritySetting();
            if (AlbumId < 0)
            {
                DataFactory.Instance.AddUserToRightsType(dlstUsers.SelectedItem.Text, AlbumId);
            }
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }

        private void SaveSecuritySetting()
        {
            SaveSecuritySetting( false, true );
        }

        /// <summary>
        /// For regular albums (AlbumId &gt; 0), entries whose combined mask is 0 are dropped before
        /// saving. Special albums keep every posted entry with its RightsList. The recursive and
        /// removeNotSetRights flags are passed to SetAlbumRights, and listeners are then told that
        /// security data changed.
        /// </summary>
        private void SaveSecuritySetting( bool recursive, bool removeNotSetRights )
        {
            AlbumRightsList rights = GetPostedRights();

            if ( AlbumId > 0 )
            {
                AlbumRightsList tmp = new AlbumRightsList();
                for ( int i = 0; i < rights.Count; i++ )
                {
                    if ( rights[ i ].Rights > 0 )
                    {
                        tmp.Add( rights[ i ] );
                    }
                }

                rights = tmp;
            }

            DataFactory.Instance.SetAlbumRights(AlbumId, rights, recursive, removeNotSetRights );

            DataFactory.Instance.NotifyListeners( CachUpdateTypes.Security, 0 );
        }

        /// <summary>
        /// Rebuilds one AlbumRights entry per posted checkbox name. Browsers post only ticked
        /// checkboxes, so a row with nothing ticked sends no key and produces no entry.
        /// </summary>
        private AlbumRightsList GetPostedRights()
        {
            AlbumRightsList rights = new AlbumRightsList();

            int albumId = AlbumId;
            string[] keys = Request.Form.AllKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                // Only the checkbox names written by Page_Load start with "type=", so other form
                // fields are skipped.
                if (keys[i].StartsWith("type="))
                {
                    AlbumRights security = new AlbumRights();

                    string key = keys[i];
                    // Splits the name into pairs using '=' and ':', giving the keys type, SID and
                    // EID.
                    HashtableString vals = HashtableString.Parse(key, "=", ":");

                    int sid = StringUtil.ToInt32( vals[ "SID" ] );
                    int eid = StringUtil.ToInt32( vals[ "EID" ] );
                    string type = vals[ "type" ];

                    if ( type != null )
                    {
                        security.SID = eid;
                        security.IsUser = type.ToUpper().Equals( "USER" );

                        // When SID is 0, the identity is looked up by EID to get both its id and
                        // its name. If the lookup finds nothing, the whole key is skipped.
                        if ( sid == 0 )
                        {
                            Sid id = Sid.Load( eid );
                            if ( id == null )
                            {
                                continue;
                            }
                            security.Username = id.Name;
                            sid = id.ID;
                        }
                        
                        security.SID = sid;
                        
                        int rigVal = 0;

                        // All values posted under this shared name, one for each ticked box in the
                        // row.
                        string[] vs = Request.Form.GetValues( key );
                        
                        if ( vs != null && vs.Length > 0 )
                        {
                            for ( int j = 0; j < vs.Length; j++ )
                            {
                                // Special albums get one Rights entry per ticked RightsId, each
                                // with Value 1. Regular albums OR the values into a mask; for
                                // example, ticked values "1" and "8" give 9.
                                if ( albumId < 0 )
                                {
                                    Rights r = new Rights( StringUtil.ToInt32( vs[ j ], 0 ), 
                                        null, 0 );
                                    r.Value = 1;
                                    security.RightsList.Add( r );
                                }
                                else
                                {
                                    rigVal |= StringUtil.ToInt32( vs[ j ], 0 );
                                }
                            }
                        }


                        // For special albums rigVal stays 0, and their rights travel in RightsList
                        // instead.
                        security.Rights = rigVal;
                        rights.Add(security);
                    }
                }
            }
            return rights;
        }

        /// <summary>
        /// Special albums fall back to a save that does not remove unticked rights. Regular albums
        /// pass the posted rights and the increase flag to ModifyAlbumRights, with true from the
        /// add button and false from the remove button. Unlike SaveSecuritySetting, rows whose mask
        /// is 0 are not filtered out here.
        /// </summary>
        private void ModifyRights( bool increase, bool recursive )
        {
            if ( AlbumId < 0 )
            {
                SaveSecuritySetting( recursive, false );
                return;
            }

            AlbumRightsList rights = GetPostedRights();

            DataFactory.Instance.ModifyAlbumRights( AlbumId, rights, recursive, increase );

            DataFactory.Instance.NotifyListeners( CachUpdateTypes.Security, 0 );
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Event handlers are wired before base.OnInit, so Page_Load and the button clicks are
        /// hooked up before the page lifecycle continues.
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
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            btnAddGroupButton.Click += new System.EventHandler(this.btnAddGroupButton_Click);
            btnAddUserButton.Click += new System.EventHandler(this.btnAddUserButton_Click);
            btnSaveButton.Click += new System.EventHandler(this.btnSaveButton_Click);
            btnSaveRecursiveButton.Click += new System.EventHandler(this.btnSaveRecursiveButton_Click);
            btnAddRecursiveButton.Click += new System.EventHandler(this.btnAddRecursiveButton_Click);
            btnRemoveRecursiveButton.Click += new System.EventHandler(this.btnRemoveRecursiveButton_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        
        #endregion

        /// <summary>
        /// Looks up a key under the SecurityAdmin section, using defaultValue when the key has no
        /// translation.
        /// </summary>
        protected string EPiTranslate( string key, string defaultValue )
        {
            return TranslateClass.Translate( "/ImageStoreEPi/SecurityAdmin/" + key, defaultValue );
        }

        /// <summary>
        /// Same lookup with a null default.
        /// </summary>
        protected string EPiTranslate( string key )
        {
            return EPiTranslate( key, null );
        }


        /// <summary>
        /// Saves the grid recursively and removes rights that are not ticked.
        /// </summary>
        private void btnSaveRecursiveButton_Click(object sender, System.EventArgs e)
        {
            SaveSecuritySetting( true, true );
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }

        /// <summary>
        /// Adds the posted rights recursively through ModifyRights with increase set to true.
        /// </summary>
        private void btnAddRecursiveButton_Click(object sender, System.EventArgs e)
        {
            ModifyRights( true, true );
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }

        /// <summary>
        /// Removes the posted rights recursively through ModifyRights with increase set to false.
        /// </summary>
        private void btnRemoveRecursiveButton_Click(object sender, System.EventArgs e)
        {
            ModifyRights( false, true );
            Response.Redirect( Request.Path + "?" + Request.QueryString );
        }
    }
}
