/*
 * Code-behind for the link dialog page: it loads link plugins from assemblies on disk, reads the
 * link being edited from the request, and works out which tab, radio option and input values the
 * markup should show. Page_Load takes one of two paths. When ActionMode is posted, it answers a
 * small script request. Otherwise it classifies the image and url request values, first against
 * plugins and then against built-in link kinds. The lazily built plugin lists feed one another:
 * all plugins are split by PluginType, and target plugins are split again by TargetArea. Most
 * properties cache their value in a backing field for the life of the page instance, so each
 * request builds them once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Configuration;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.FileSystem;
using DradeRa.Edit.Beldavia.DradeRa.Legacy;
using DradeRa.Edit.Beldavia.DradeRa.Tools;
using EPiServer.Security;

namespace DradeRa.Edit.Beldavia.DradeRa
{
	/// <summary>
	/// Summary description for DradeRa.
	/// </summary>
	public class DradeRa : System.Web.UI.Page
	{

		#region protected lists of information/target plugins
		
		/// <summary>
		/// Filled on first access by scanning bin/DradeRaPlugins under the site root for *.dll
		/// files, loading each one and creating an instance of every non-abstract type assignable
		/// to IBeldaviaLinkEditorPlugin; interfaces count as abstract, so they are skipped. The
		/// field belongs to the page instance, so the scan runs again on each request. If the
		/// folder is missing, the list stays empty rather than null.
		/// </summary>
		private IBeldaviaLinkEditorPluginList _allPlugins;
		protected IBeldaviaLinkEditorPluginList AllPlugins 
		{
			get
			{
				if( _allPlugins == null )
				{
					_allPlugins = new IBeldaviaLinkEditorPluginList();
					DirectoryInfo dir = new DirectoryInfo(Server.MapPath(LEConfig.RootDir + "bin/DradeRaPlugins"));

					if( dir.Exists )
					{
						FileInfo[] files = dir.GetFiles("*.dll");
						foreach( FileInfo file in files )
						{
							Assembly currAssembly = Assembly.LoadFrom(file.FullName);
							Type[] currTypes = currAssembly.GetTypes();

							foreach (Type currType in currTypes)
							{
								if (!(currType.IsAbstract) && typeof(IBeldaviaLinkEditorPlugin).IsAssignableFrom(currType))
								{
									IBeldaviaLinkEditorPlugin obj = currAssembly.CreateInstance(currType.FullName) as IBeldaviaLinkEditorPlugin;
									if (obj != null) 
									{
										_allPlugins.Add(obj);
									}						
								}
							}
						}
					}
				}

				return _allPlugins;
			}
		}
		
		/// <summary>
		/// Information plugins in load order, taken from AllPlugins; Page_Load tries them in this
		/// order against the image value and the first match wins.
		/// </summary>
		private IBeldaviaLinkEditorPluginList _informationPlugins;
		protected IBeldaviaLinkEditorPluginList InformationPlugins
		{
			get
			{
				if( _informationPlugins == null )
				{
					_informationPlugins = new IBeldaviaLinkEditorPluginList();
					for( int i = 0; i < AllPlugins.Count; i++ )
					{
						if( AllPlugins[i].PluginType == BeldaviaLinkEditorPluginType.Information )
						{
							_informationPlugins.Add(AllPlugins[i]);
						}
					}
				}
				return _informationPlugins;
			}
		}

		/// <summary>
		/// Set in Page_Load to the first information plugin whose ValidateURL accepts the image
		/// value; stays null when none does.
		/// </summary>
		protected IBeldaviaLinkEditorPlugin ActiveInformationPlugin;

		/// <summary>
		/// Target plugins from AllPlugins in load order; Page_Load tests the url value against
		/// each, and the first to accept it decides the active radio and target area.
		/// </summary>
		private IBeldaviaLinkEditorPluginList _targetPlugins;
		protected IBeldaviaLinkEditorPluginList TargetPlugins
		{
			get
			{
				if( _targetPlugins == null )
				{
					_targetPlugins = new IBeldaviaLinkEditorPluginList();
					for( int i = 0; i < AllPlugins.Count; i++ )
					{
						if( AllPlugins[i].PluginType == BeldaviaLinkEditorPluginType.Target )
						{
							_targetPlugins.Add(AllPlugins[i]);
						}
					}
				}
				return _targetPlugins;
			}
		}

		protected IBeldaviaLinkEditorPlugin ActiveTargetPlugin;

		/// <summary>
		/// This list and the two after it regroup target plugins by TargetArea, one list per area;
		/// a target plugin whose area is None lands in none of the three.
		/// </summary>
		private IBeldaviaLinkEditorPluginList _webbPageTargetPlugins;
		protected IBeldaviaLinkEditorPluginList WebbPageTargetPlugins
		{
			get
			{	
				if( _webbPageTargetPlugins == null )
				{
					_webbPageTargetPlugins = new IBeldaviaLinkEditorPluginList();
					for( int i = 0; i < TargetPlugins.Count; i++ )
					{
						if( TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.WebbPage )
						{
							_webbPageTargetPlugins.Add(TargetPlugins[i]);
						}
					}
				}
				return _webbPageTargetPlugins;
			}
		}

		private IBeldaviaLinkEditorPluginList _fileTargetPlugins;
		protected IBeldaviaLinkEditorPluginList FileTargetPlugins
		{
			get
			{	
				if( _fileTargetPlugins == null )
				{
					_fileTargetPlugins = new IBeldaviaLinkEditorPluginList();
					for( int i = 0; i < TargetPlugins.Count; i++ )
					{
						if( TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.File )
						{
							_fileTargetPlugins.Add(TargetPlugins[i]);
						}
					}
				}
				return _fileTargetPlugins;
			}
		}

		private IBeldaviaLinkEditorPluginList _mailToTargetPlugins;
		protected IBeldaviaLinkEditorPluginList MailToTargetPlugins
		{
			get
			{	
				if( _mailToTargetPlugins == null )
				{
					_mailToTargetPlugins = new IBeldaviaLinkEditorPluginList();
					for( int i = 0; i < TargetPlugins.Count; i++ )
					{
						if( TargetPlugins[i].TargetArea == BeldaviaLinkEditorPluginTargetArea.MailTo )
						{
							_mailToTargetPlugins.Add(TargetPlugins[i]);
						}
					}
				}
				return _mailToTargetPlugins;
			}
		}


		#endregion



		

		#region protected languages
		
		/// <summary>
		/// Name and ID pair for the language selector; an empty ID marks the automatic choice.
		/// </summary>
		protected class Language 
		{
			private string _name;
			public string Name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
				}
			}

			private string _iD;
			public string ID
			{
				get
				{
					return _iD;
				}
				set
				{
					_iD = value;
				}
			}

			public Language(string name, string ID) 
			{
				Name = name;
				this.ID = ID;
			}
		}


	
		/// <summary>
		/// Always starts with the translated automatic entry with an empty ID, followed by one
		/// entry per language branch, but only when globalization is enabled in configuration.
		/// </summary>
		private List<Language> _languages;
		protected List<Language> Languages 
		{
			get
			{
				if( _languages == null ) 
				{
					_languages = new List<Language>();
					_languages.Add( new Language(EPiTranslate("LanguageSelectionAutomatic", "Automatically"), string.Empty ) );
					if( LEConfig.GlobalizationEnabled )
					{
						LanguageBranchCollection lbc = LEConfig.Languages;
						foreach( LanguageBranch lb in lbc )
						{
							_languages.Add( new Language( lb.Name, lb.LanguageID ) );
						}
					}
				}
				return _languages;
			}
		}

		#endregion

        /// <summary>
        /// Nullable so the version check runs once per page instance; true when the assembly
        /// holding EPiServer.DataFactory has version 5.0 or higher, so 4.62 gives false and 5.1
        /// gives true.
        /// </summary>
        private bool? _isEPiCMS;
		protected bool IsEPiCMS
        {
            get
            {
                if (_isEPiCMS == null)
                {
                    Version epiVersion = Assembly.GetAssembly(typeof(EPiServer.DataFactory)).GetName().Version;

                    _isEPiCMS = (epiVersion >= new Version(5, 0));
                }

                return (bool)_isEPiCMS;
            }
        }
	
		#region protected construction/version variables	
		
		private static string _linkToolVersion;
		protected static string LinkToolVersion 
		{
			get
			{
				if( _linkToolVersion == null ) 
				{
					Type thisClassType =	typeof(DradeRa);
					_linkToolVersion = thisClassType.Assembly.GetName().Version.ToString(2);
				}

				return _linkToolVersion;
			}
		}

		#endregion

		#region protected form post variables

		#region actionMode

		/// <summary>
		/// ActionMode is true when the request carries an ActionMode value at all, whatever its
		/// content; the separate checked flag is needed because false cannot mark the field as not
		/// yet read.
		/// </summary>
		private bool _actionMode;
		private bool actionModeChecked;

		private bool ActionMode 
		{
			get
			{
				if( !actionModeChecked ) 
				{
					actionModeChecked = true;
					_actionMode = (Request["ActionMode"] != null);
				}

				return _actionMode;
			}
		}

		#endregion

		#region action string

		/// <summary>
		/// Null outside action mode; inside it, the Action value lowercased, or an empty string
		/// when absent, so PAGEURL and pageurl both reach the pageurl case in Page_Load.
		/// </summary>
		private string _action;
		private string Action 
		{
			get
			{
				if( _action == null && ActionMode ) 
				{
					_action = Request["Action"];
					if( _action == null ) 
					{
						_action = "";
					}
					else
					{
						_action = _action.ToLower();
					}
				}

				return _action;
			}
		}

		#endregion

		#region callbackFunction string

		/// <summary>
		/// Read from the request and not checked here; GetPageLinkURL checks its form before
		/// writing it into script.
		/// </summary>
		private string _callbackFunction;
		private string CallbackFunction 
		{
			get
			{
				if( _callbackFunction == null ) 
				{
					_callbackFunction = Request["CallbackFunction"];
				}

				return  _callbackFunction;
			}
		}

		#endregion

		#region Folder and Parrent ID

        /// <summary>
        /// PageFolderID, PageID and ParrentID all turn their request value into a positive integer
        /// string or "0": a missing value, "abc" (ToInt gives 0) and "-5" all give "0", while "42"
        /// gives "42".
        /// </summary>
        protected string PageFolderID
        {
            get
            {
                if (Request["PageFolderID"] == null)
                {
                    return "0";
                }
                else
                {
                    int intVal = StringTool.ToInt(Request["PageFolderID"]);

                    if (intVal > 0)
                    {
                        return intVal + "";
                    }
                    return "0";
                }
            }
        }

		protected string PageID
		{
			get
			{
				if (Request["PageID"] == null) 
				{
					return "0";
				} 
				else 
				{
					int intVal = StringTool.ToInt (Request["PageID"]);

					if (intVal > 0) 
					{
						return "" + intVal;
					}
					return "0";
				}
			}
		}
		protected string ParrentID
		{
			get
			{
				if (Request["parrentID"] == null) 
				{
					return "0";
				} 
				else 
				{
					int intVal = StringTool.ToInt (Request["parrentID"]);

					if (intVal > 0) 
					{
						return "" + intVal;
					}
					return "0";
				}
			}
		}
		#endregion

		#region targetTab int

		/// <summary>
		/// Zero-based index derived from the enum values: WebbPage 1 gives 0, File 2 gives 1,
		/// MailTo 3 gives 2, and the default None 255 gives 254.
		/// </summary>
		protected int ActiveTargetTab
		{
			get
			{
				return ((int) ActiveTargetArea - 1);
			}
		}

		#endregion
		
		#region linkRadio string
		
		protected string ActiveTargetRadio
		{
			get
			{
				return _activeTargetRadio;
			}
		}
		private string _activeTargetRadio;

		#endregion

		#region linkPage page

		/// <summary>
		/// Falls back to linkRadioText when Page_Load set no link radio, so the text link option is
		/// selected by default.
		/// </summary>
		protected string ActiveLinkRadio
		{
			get
			{
				if( _activeLinkRadio == null)
				{
					return "linkRadioText";
				}
				else
				{
					return _activeLinkRadio;
				}
			}
		}
		private string _activeLinkRadio;

		#endregion

		#region image string
		
		protected string Image 
		{
			get
			{
				return _image;
			}
		}
		private string _image;
		
		#endregion

		#region targetFrame string

		/// <summary>
		/// The target request value, with a missing value read as an empty string, so the markup
		/// can write it without a null check.
		/// </summary>
		protected string TargetFrame
		{
			get
			{
				if( _targetFrame == null )
				{
					_targetFrame = Request["target"];

					if( _targetFrame == null )
					{
						_targetFrame = "";
					}
				}

				return _targetFrame;
			}
		}
		private string _targetFrame;

		#endregion
    
		#region cssClass string

		protected string CssClass
		{
			get
			{
				return Request["cssClass"];
			}
		}

		#endregion

		#region url string

		#region externalURL

		protected string ExternalURL
		{
			get
			{
				if( _externalURL == null )
				{
					return "http://";
				}

				return _externalURL;
			}
		}		
		private string _externalURL;

		#endregion

		#region localPageDisplayValue

		protected string LocalPageDisplayValue
		{
			get
			{
				return _localPageDisplayValue;
			}
		}		
		private string _localPageDisplayValue;

		#endregion

		#region localPageLink string

		protected string LocalPageLinkURL
		{
			get
			{
				return _localPageLinkURL;
			}
		}		
		private string _localPageLinkURL;

		#endregion

		#region localPageID string
		
		protected string LocalPageID
		{
			get
			{
				return _localPageID;
			}
		}
		private string _localPageID;

		#endregion

		#region bookmark string
		
		protected string Bookmark
		{
			get
			{
				return _bookmark;
			}
		}
		private string _bookmark;

		#endregion

		#region localFileURL

		protected string LocalFileURL
		{
			get
			{
				if( _localFileURL == null )
				{
					return "file:///";
				}

				return _localFileURL;
			}
		}		
		private string _localFileURL;

		#endregion

		#region localUnifiedFile

		protected string LocalUnifiedFile
		{
			get
			{
				return _localUnifiedFile;
			}
		}		
		private string _localUnifiedFile;

		#endregion

		#region mailTo string

		protected string MailTo
		{
			get
			{
				return _mailTo;
			}
		}
		private string _mailTo;
		#endregion

		#region virtualIconPath

		/// <summary>
		/// Read from the DradeRaLinkIconPath app setting, trimmed and given a trailing slash, so
		/// /icons becomes /icons/; stays null when the setting is absent, and LinkIcons then stays
		/// null as well.
		/// </summary>
		protected string VirtualIconPath
		{
			get
			{
				if( _virtualIconPath == null )
				{
					_virtualIconPath = ConfigurationManager.AppSettings["DradeRaLinkIconPath"];

					if( _virtualIconPath != null )
					{
						_virtualIconPath = _virtualIconPath.Trim();
						if( !_virtualIconPath.EndsWith("/") )
						{
							_virtualIconPath += "/";
						}
					}
				}

				return _virtualIconPath;
			}
		}

		private string _virtualIconPath;

		#endregion

		#region linkIcons

		/// <summary>
		/// File names, not paths, of every file in the icon folder. Any failure, from mapping the
		/// path to listing the folder, is swallowed and leaves the result null. The result is also
		/// null for a missing setting, a missing folder or an empty folder, and in those cases the
		/// lookup repeats on every access because null marks the value as not yet loaded.
		/// </summary>
		protected string[] LinkIcons
		{
			get
			{
				if( _linkIcons == null )
				{
					try
					{
						if( VirtualIconPath != null )
						{
							DirectoryInfo iconDir = new DirectoryInfo(Server.MapPath(VirtualIconPath));

							if( iconDir.Exists )
							{
								FileInfo[] iconFiles = iconDir.GetFiles();

								if( iconFiles != null && iconFiles.Length > 0 )
								{
									_linkIcons = new string[iconFiles.Length];
									for( int i = 0; i < iconFiles.Length; i++ )
									{
										_linkIcons[i] = iconFiles[i].Name;
									}
								}
							}
						}
					}
					catch
					{}
				}
				return _linkIcons;
			}
		}
		private string[] _linkIcons;

		#endregion
		#endregion
		
		#region img clickable href
		private string _altTextInputHeading;

		/// <summary>
		/// Uses the request value when it is non-empty, otherwise the translated Alt-text label.
		/// </summary>
		protected string AltTextInputHeading 
		{
			get
			{
				if (_altTextInputHeading == null)
				{
					if (Request["AltTextInputHeading"] != null && Request["AltTextInputHeading"].Length > 0)
					{
						_altTextInputHeading = Request["AltTextInputHeading"];
					}
					else
					{
						_altTextInputHeading = EPiTranslate("TextClickableImageAltText", "Alt-text");
					}
				}

				return _altTextInputHeading;
			}
		}
		#endregion

		#region deleteButton
		private bool _hideDeleteButton;
		private bool hideDeleteButtonChecked;

		/// <summary>
		/// True only when HideDeleteButton is present and reads true after trimming and
		/// lowercasing, so " True " counts and "yes" does not.
		/// </summary>
		protected bool HideDeleteButton
		{
			get
			{
				if( !hideDeleteButtonChecked ) 
				{
					hideDeleteButtonChecked = true;
					_hideDeleteButton = (Request["HideDeleteButton"] != null && Request["HideDeleteButton"].Trim().ToLower().Equals("true"));
				}

				return _hideDeleteButton;
			}
		}

		#endregion

		#endregion
		/// <summary>
		/// Stays None unless Page_Load classifies the url; ActiveTargetTab is derived from it.
		/// </summary>
		private BeldaviaLinkEditorPluginTargetArea ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.None;


		#region page methods		
		
		/// <summary>
		/// InitializeComponent wires Page_Load to the Load event before base.OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#region Getters and Setters
		/// <summary>
		/// Answers the pageurl action: it looks up the page given by the pageid value and writes a
		/// script that calls the parent window's function named by CallbackFunction with that
		/// page's PageLinkURL. Nothing is written when pageid is not positive or the callback name
		/// is missing or fails the pattern.
		/// </summary>
		private void GetPageLinkURL()
		{
			int pageID = StringTool.ToInt( Request["pageid"]);

			// The pattern allows only a JavaScript identifier start followed by identifier
			// characters and dots, such as editor.setUrl, because the name is pasted into the eval
			// string without escaping.
			if( pageID > 0 && CallbackFunction != null && Regex.IsMatch(CallbackFunction, @"^[A-Za-z_$][A-Za-z0-9_$.]*$") )
			{
				PageReference pr = new PageReference(pageID);
				PageData pd = LEConfig.GetPage(pr);


				// When the page is not found, the callback still runs, with an empty string,
				// because JsStringEncode turns null into an empty string.
				this.Controls.Add(
					new LiteralControl(
					@"
<script language=JavaScript>
	var callback = eval( 'parent." + CallbackFunction +@"' );
	if( callback ){
		callback( '" + JsStringEncode(pd == null ? null : Convert.ToString(pd.Property["PageLinkURL"])) +@"' );
	}
</script>
"));
			}
		}

		private static string JsStringEncode(string value)
		{
			if( value == null )
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder(value.Length);
			foreach( char c in value )
			{
				switch( c )
				{
					case '\\': sb.Append("\\\\"); break;
					case '\'': sb.Append("\\'"); break;
					case '"': sb.Append("\\\""); break;
					case '\r': sb.Append("\\r"); break;
					case '\n': sb.Append("\\n"); break;
					case '<': sb.Append("\\x3C"); break;
					case '>': sb.Append("\\x3E"); break;
					case '&': sb.Append("\\x26"); break;
					default:
						if( c < 0x20 || c == '\u2028' || c == '\u2029' )
						{
							sb.Append("\\u").Append(((int)c).ToString("X4"));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			return sb.ToString();
		}
		
		#endregion

		/// <summary>
		/// Looks up a dialog text under /BeldaviaLinkEditor/Dialog/, so LanguageSelectionAutomatic
		/// reads /BeldaviaLinkEditor/Dialog/LanguageSelectionAutomatic; fallBack is used when no
		/// translation exists.
		/// </summary>
		protected string EPiTranslate(string that, string fallBack)
		{
			return EPiServer.Global.EPLang.TranslateFallback("/BeldaviaLinkEditor/Dialog/"+that, fallBack);
		}

		#endregion

		#region Page_Load
		protected void Page_Load(object sender, System.EventArgs e) 
		{
			// Sets the UI language from the user's language setting before any translated text,
			// such as the first Languages entry, is read.
			LEConfig.SetLanguage();
			if( ActionMode )
			{
				// Action requests drop the page's controls so the response carries only what the
				// action adds, such as the callback script.
				this.Controls.Clear();

				// Only pageurl is handled; any other action returns the emptied page.
				switch( Action )
				{
					case "pageurl":
						GetPageLinkURL();
						break;
					default:
						break;
				}
			}
			else
			{
				#region store image variable


				string image = Request["image"];

				if( image != null ) 
				{
					image = image.Trim();

					if( image.Length > 0 )
					{
						// Information plugins get the first claim on the image value; only when
						// none accepts it is the raw value kept as an ordinary image link.
						for( int i = 0; i < InformationPlugins.Count; i++ )
						{
							if( InformationPlugins[i].ValidateURL(image) )
							{
								ActiveInformationPlugin = InformationPlugins[i];
								_activeLinkRadio = "linkRadio" + InformationPlugins[i].UniquePluginName;
								break;
							}
						}

						if( ActiveInformationPlugin == null )
						{
							_image = image; 
							if( _image != null && _image.Trim().Length == 0 )
							{
								_image = null;	
								_activeLinkRadio = "linkRadioText";
							}
							else
							{
								_activeLinkRadio = "linkRadioImage";
							}
						}
					}
				}

				#endregion
			
				#region store target variable

				string url = Request["url"];

				if( url != null ) 
				{
					url = url.Trim();

					if( url.Length > 0 )
					{
						// Target plugins are tried first; the first to accept the url sets the
						// radio id from its UniquePluginName and takes its TargetArea, and the
						// built-in checks below are skipped.
						for( int i = 0; i < TargetPlugins.Count; i++ )
						{
							if( TargetPlugins[i].ValidateURL(url) )
							{
								ActiveTargetPlugin = TargetPlugins[i];
								_activeTargetRadio = "targetRadio" + TargetPlugins[i].UniquePluginName;
								ActiveTargetArea = TargetPlugins[i].TargetArea;

								break;
							}
						}

						if( ActiveTargetPlugin == null )
						{
							if( url.ToLower().IndexOf("file://") == 0)
							{
								_localFileURL = url;
								ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.File;
								_activeTargetRadio = "targetRadioFile";
								return;

							}
							else
							{
								if( url.ToLower().IndexOf("://") > -1 )
								{
									_externalURL = url;
									ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
									_activeTargetRadio = "targetRadioExternalPage";
									return;
								}
								else
								{
									if( url.IndexOf("mailto:") == 0)
									{
										// The mailto: prefix is cut off so the input shows only
										// what follows it, e.g. mailto:x gives x.
										_mailTo = url.Substring("mailto:".Length);
										ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.MailTo;
										_activeTargetRadio = "targetRadioEmail";
										return;
									}
									else
									{
										if( url.IndexOf("#") == 0 )
										{
											// #top keeps only top as the bookmark name.
											_bookmark = url.Substring(1);
											ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
											_activeTargetRadio = "targetRadioAnchor";
											return;

										}
										else
										{
											// A url that parses to a positive page id whose page
											// can be loaded becomes a local page link shown as
											// name and id, e.g. Start [5]. When it parses but the
											// page is missing, nothing is set, the unified file
											// check is not tried, and ActiveTargetArea stays None.
											PageReference pr = PageReference.ParseUrl(url);

											if( pr.IsValue() && pr.ID > 0 )
											{
												PageData pd = LEConfig.GetPage(pr);
												if( pd != null )
												{
													_localPageDisplayValue = pd.PageName + " [" + pr.ID + "]";
													_localPageLinkURL = url;
													_localPageID = "" + pr.ID;
													ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.WebbPage;
													_activeTargetRadio = "targetRadioLocalPage";
													return;
												}
											}
											else if( LEConfig.UnifiedFileExists(url) )
											{
												// Reached only when the url does not parse to a page
												// reference with a positive id and the file system
												// reports a file at that path.
												_localUnifiedFile = url;
												ActiveTargetArea = BeldaviaLinkEditorPluginTargetArea.File;
												_activeTargetRadio = "targetRadioUploadFile";
												return;
											}
										}
									}
								}
							}
						}
					}
				}

				#endregion
			}
		}

		#endregion

	}
}
