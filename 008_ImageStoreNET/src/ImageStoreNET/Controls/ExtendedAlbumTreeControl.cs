/*
 * Holds the settings and lazily computed state for an album tree control that derived classes
 * render. The settings cover which album groups to show, link URLs and targets, node colors,
 * icons, context-menu attribute names, and the selected and root albums. Most members are plain
 * stored values. A few getters compute on first read and cache the result: the selected album's
 * ancestor path, the once-sorted root album children, the grouped upload album and the
 * context-menu switch. The path, sort flag and context-menu result are not recomputed when the
 * values they depend on are set later. The current user comes from the hosting page, which must be
 * a BaseForm.
 */
namespace ImageStoreNET.Controls
{
	using System;
	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using EPiServer.Security;
	using EPiServer.DataAbstraction;

	/// <summary>
	/// Summary description for ExtendedAlbumTreeControl.
	/// </summary>
	public abstract class ExtendedAlbumTreeControl : BaseControl
	{
		#region Public Members and Properties
		
		bool _showRegularAlbums;
		/// <summary>
		/// Visibility flags for the album groups all default to false, so a derived tree shows none
		/// of these groups unless they are set.
		/// </summary>
		public bool ShowRegularAlbums {
			set
			{
				_showRegularAlbums = value;
			}
			get
			{
				return _showRegularAlbums;
			}
		}
		
		bool _showPersonalAlbum;
		public bool ShowPersonalAlbum {
			set
			{
				_showPersonalAlbum = value;
			}
			get
			{
				return _showPersonalAlbum;
			}
		}

		bool _showArchiveAlbum;
		public bool ShowArchiveAlbum{
			set
			{
				_showArchiveAlbum = value;
			}
			get
			{
				return _showArchiveAlbum;
			}
		}
		
		bool _showUploadAlbum;
		public bool ShowUploadAlbum{
			set
			{
				_showUploadAlbum = value;
			}
			get
			{
				return _showUploadAlbum;
			}
		}
		
		bool _showOrderAlbum;
		public bool ShowOrderAlbum {
			set
			{
				_showOrderAlbum = value;
			}
			get
			{
				return _showOrderAlbum;
			}
		}
		
		bool _showEPiServerUploads;
		public bool ShowEPiServerUploads
		{
			set
			{
				_showEPiServerUploads = value;
			}
			get
			{
				return _showEPiServerUploads;
			}
		}

		bool _displayAlbumCategories;
		public bool DisplayAlbumCategories {
			set
			{
				_displayAlbumCategories = value;
			}
			get
			{
				return _displayAlbumCategories;
			}
		}
		
		bool _displayNumberOfImages;
		public bool DisplayNumberOfImages {
			set
			{
				_displayNumberOfImages = value;
			}
			get
			{
				return _displayNumberOfImages;
			}
		}
		
		/// <summary>
		/// Link URLs and the link target have no defaults and stay null until assigned.
		/// </summary>
		string _albumLinkURL;
		public string AlbumLinkURL {
			set
			{
				_albumLinkURL = value;
			}
			get
			{
				return _albumLinkURL;
			}
		}

		string _albumLinkTarget;
		public string AlbumLinkTarget {
			set
			{
				_albumLinkTarget = value;
			}
			get
			{
				return _albumLinkTarget;
			}
		}


		string _rootAlbumURL;
		public string RootAlbumURL {
			set
			{
				_rootAlbumURL = value;
			}
			get
			{
				return _rootAlbumURL;
			}
		}
		
		string _uploadAlbumLinkURL;
		public string UploadAlbumLinkURL {
			set
			{
				_uploadAlbumLinkURL = value;
			}
			get
			{
				return _uploadAlbumLinkURL;
			}
		}
		
		string _personalAlbumLinkURL;
		public string PersonalAlbumLinkURL {
			set
			{
				_personalAlbumLinkURL = value;
			}
			get
			{
				return _personalAlbumLinkURL;
			}
		}

		string _orderAlbumLinkURL;
		public string OrderAlbumLinkURL {
			set
			{
				_orderAlbumLinkURL = value;
			}
			get
			{
				return _orderAlbumLinkURL;
			}
		}
		
		string _archiveAlbumLinkURL;
		public string ArchiveAlbumLinkURL {
			set
			{
				_archiveAlbumLinkURL = value;
			}
			get
			{
				return _archiveAlbumLinkURL;
			}
		}

		/// <summary>
		/// Node colors default to black text for unselected nodes, and white text on a #0a246a
		/// background for the selected node.
		/// </summary>
		string _unSelectedNodeTextColor = "black";
		public string UnSelectedNodeTextColor {
			set
			{
				_unSelectedNodeTextColor = value;
			}
			get
			{
				return _unSelectedNodeTextColor;
			}
		}

		string _selectedNodeTextColor = "white";
		public string SelectedNodeTextColor {
			set
			{
				_selectedNodeTextColor = value;
			}
			get
			{
				return _selectedNodeTextColor;
			}
		}

		string _selectedNodeBackgroundColor = "#0a246a";
		public string SelectedNodeBackgroundColor {
			set
			{
				_selectedNodeBackgroundColor = value;
			}
			get
			{
				return _selectedNodeBackgroundColor;
			}
		}

		string _noRightsAlbumStyleClassName;
		public string NoRightsAlbumStyleClassName {
			set
			{
				_noRightsAlbumStyleClassName = value;
			}
			get
			{
				// When no class name has been assigned, falls back to a name unique to this
				// control instance, built from its ClientID.
				if (_noRightsAlbumStyleClassName== null) return ClientID + "noRightsAlbum";
				return _noRightsAlbumStyleClassName;
			}
		}

		int _selectedAlbumID;
		/// <summary>
		/// A value of zero or less means nothing is selected, and SelectedAlbumPath then stays
		/// null.
		/// </summary>
		public int SelectedAlbumID {
			set
			{
				_selectedAlbumID = value;
			}
			get
			{
				return _selectedAlbumID;
			}
		}

		string _selectedAlbumPath;
		/// <summary>
		/// Builds a comma-separated list of album ids from the top-level album down to the selected
		/// one. It is computed on the first read that has a selection and then cached, so later
		/// changes to SelectedAlbumID do not update it.
		/// </summary>
		protected string SelectedAlbumPath {
			get
			{
				if (_selectedAlbumPath == null && SelectedAlbumID > 0)
				{
					int rootAlbumID = DataFactory.Instance.RootAlbum.Id;
					Album album = DataFactory.Instance.RootAlbum.GetIndexedAlbum(SelectedAlbumID);
					_selectedAlbumPath = "";
					// Walks parent links upward, prepending each id, and stops once an album's
					// parent is the root. For example, selected album 7 under album 3 under root 1
					// gives "7," and then "3,7,".
					while (album != null)
					{
						_selectedAlbumPath = album.Id + "," + _selectedAlbumPath;
						if (album.ParentAlbumId == rootAlbumID) break;
						album = album.ParentAlbum;
					}
					// Removes the trailing comma left by prepending "id,", so the example above
					// ends as "3,7".
					if (_selectedAlbumPath.EndsWith(",")) _selectedAlbumPath = _selectedAlbumPath.TrimEnd(',');
				}
				return _selectedAlbumPath;
			}
		}

		Album _rootAlbum;
		public Album RootAlbum{
			set
			{
				_rootAlbum = value;
			}
			get
			{			
				// Children are sorted by translated name only on the first read that finds an
				// album. The setter does not clear the flag, so an album assigned after that first
				// sort is returned unsorted.
				if (!rootAlbumsSorted && _rootAlbum != null){
					rootAlbumsSorted = true;
					_rootAlbum.ChildAlbums.SortByTranslatedName();
				}
				return _rootAlbum;
			}
		}


		Album _uploadedFilesAlbum = null;
		public Album UploadedFilesAlbum {
			set
			{
				_uploadedFilesAlbum = value;
			}
			get
			{
				// Builds a grouping album with id -1 whose children are the current user's upload
				// albums. Its image count is reset to 0 and then summed from the children, so
				// children with 4 and 6 images give 10. The album is built on first read and
				// reused until it is replaced through the setter.
				if (_uploadedFilesAlbum == null)
				{
					_uploadedFilesAlbum = new Album(TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum"), -1);
					AlbumList childAlbums = _uploadedFilesAlbum.ChildAlbums;
					DataFactory.Instance.GetUploadAlbums(CurrentUser, childAlbums);
					_uploadedFilesAlbum.NrOfImages = 0;
					foreach (Album album in childAlbums)
					{
						_uploadedFilesAlbum.NrOfImages += album.NrOfImages;
					}
				}
				return _uploadedFilesAlbum;
			}
		}

		Album _personalAlbum = null;
		public Album PersonalAlbum {
			set
			{
				_personalAlbum = value;
			}
			get
			{
				return _personalAlbum;
			}
		}

		Album _orderAlbum = null;
		public Album OrderAlbum {
			set
			{
				_orderAlbum = value;
			}
			get
			{
				return _orderAlbum;
			}
		}

		Album _archiveAlbum = null;
		public Album ArchiveAlbum {
			set
			{
				_archiveAlbum = value;
			}
			get
			{
				return _archiveAlbum;
			}
		}

		/// <summary>
		/// The five context-menu names below together switch the context menu on through
		/// ShowContextMenu.
		/// </summary>
		string _contextMenuItemContainer;
		public string ContextMenuItemContainer{
			set
			{
				_contextMenuItemContainer = value;
			}
			get
			{
				return _contextMenuItemContainer;
			}
		}

		string _contextMenuItemTagName;
		public string ContextMenuItemTagName{
			set
			{
				_contextMenuItemTagName = value;
			}
			get
			{
				return _contextMenuItemTagName;
			}
		}
		
		string _contextMenuItemAttribute;
		public string ContextMenuItemAttribute {
			set
			{
				_contextMenuItemAttribute = value;
			}
			get
			{
				return _contextMenuItemAttribute;
			}
		}
		
		string _contextMenuEnabledAttribute;
		public string ContextMenuEnabledAttribute
		{
			set
			{
				_contextMenuEnabledAttribute = value;
			}
			get
			{
				return _contextMenuEnabledAttribute;
			}
		}
		
		string _contextMenuItemClickFunctionAttribute;
		public string ContextMenuItemClickFunctionAttribute {
			set
			{
				_contextMenuItemClickFunctionAttribute = value;
			}
			get
			{
				return _contextMenuItemClickFunctionAttribute;
			}
		}

		bool rootAlbumsSorted = false;

		bool _showContextMenu = false;
		bool showContextMenuChecked = false;
		protected bool ShowContextMenu
		{
			get
			{
				// The menu is shown only when all five context-menu attribute names are non-null.
				// The result is fixed on first read, so these attributes must be assigned before
				// then.
				if (!showContextMenuChecked)
				{
					showContextMenuChecked = true;
					_showContextMenu = (ContextMenuItemContainer != null && ContextMenuItemTagName != null && ContextMenuItemAttribute != null && ContextMenuEnabledAttribute != null && ContextMenuItemClickFunctionAttribute != null) ? true : false;
				}
				return _showContextMenu;	
			}
		}


		string _closedAlbumIcon;
		public string ClosedAlbumIcon
		{
			set
			{
				_closedAlbumIcon = value;
			}
			get
			{
				return _closedAlbumIcon;
			}
		}

		string _expandedAlbumIcon;
		public string ExpandedAlbumIcon
		{
			set
			{
				_expandedAlbumIcon = value;
			}
			get
			{
				return _expandedAlbumIcon;
			}
		}


		string _lockedClosedAlbumIcon;
		public string LockedClosedAlbumIcon
		{
			set
			{
				_lockedClosedAlbumIcon = value;
			}
			get
			{
				return _lockedClosedAlbumIcon;
			}
		}

		string _lockedExpandedAlbumIcon;
		public string LockedExpandedAlbumIcon
		{
			set
			{
				_lockedExpandedAlbumIcon = value;
			}
			get
			{
				return _lockedExpandedAlbumIcon;
			}
		}


		string _closedPersonalAlbumIcon;
		public string ClosedPersonalAlbumIcon
		{
			set
			{
				_closedPersonalAlbumIcon = value;
			}
			get
			{
				return _closedPersonalAlbumIcon;
			}
		}

		string _expandedPersonalAlbumIcon;
		public string ExpandedPersonalAlbumIcon
		{
			set
			{
				_expandedPersonalAlbumIcon = value;
			}
			get
			{
				return _expandedPersonalAlbumIcon;
			}
		}


		string _closedArchiveAlbumIcon;
		public string ClosedArchiveAlbumIcon
		{
			set
			{
				_closedArchiveAlbumIcon = value;
			}
			get
			{
				return _closedArchiveAlbumIcon;
			}
		}

		string _expandedArchiveAlbumIcon;
		public string ExpandedArchiveAlbumIcon
		{
			set
			{
				_expandedArchiveAlbumIcon = value;
			}
			get
			{
				return _expandedArchiveAlbumIcon;
			}
		}


		string _closedUploadAlbumIcon;
		public string ClosedUploadAlbumIcon
		{
			set
			{
				_closedUploadAlbumIcon = value;
			}
			get
			{
				return _closedUploadAlbumIcon;
			}
		}

		string _expandedUploadAlbumIcon;
		public string ExpandedUploadAlbumIcon
		{
			set
			{
				_expandedUploadAlbumIcon = value;
			}
			get
			{
				return _expandedUploadAlbumIcon;
			}
		}

		string _uploadAlbumPersonNodeIcon;
		public string UploadAlbumPersonNodeIcon
		{
			set
			{
				_uploadAlbumPersonNodeIcon = value;
			}
			get
			{
				return _uploadAlbumPersonNodeIcon;
			}
		}


		string _closedOrderAlbumIcon;
		public string ClosedOrderAlbumIcon
		{
			set
			{
				_closedOrderAlbumIcon = value;
			}
			get
			{
				return _closedOrderAlbumIcon;
			}
		}

		string _expandedOrderAlbumIcon;
		public string ExpandedOrderAlbumIcon
		{
			set
			{
				_expandedOrderAlbumIcon = value;
			}
			get
			{
				return _expandedOrderAlbumIcon;
			}
		}

		string _closedEPiServerUploadAlbumIcon;
		public string ClosedEPiServerUploadAlbumIcon {
			set 
			{
				_closedEPiServerUploadAlbumIcon = value;
			}
			get 
			{
				return _closedEPiServerUploadAlbumIcon;
			}
		}

		string _expandedEPiServerUploadAlbumIcon;
		public string ExpandedEPiServerUploadAlbumIcon {
			set 
			{
				_expandedEPiServerUploadAlbumIcon = value;
			}
			get 
			{
				return _expandedEPiServerUploadAlbumIcon;
			}
		}

		string _lockIcon;
		public string LockIcon
		{
			set
			{
				_lockIcon = value;
			}
			get
			{
				return _lockIcon;
			}
		}


		string _closedRootNodeIcon;
		public string ClosedRootNodeIcon
		{
			set
			{
				_closedRootNodeIcon = value;
			}
			get
			{
				// Both root node icons fall back to the ordinary closed and expanded album icons
				// when they are not set.
				if (_closedRootNodeIcon == null) return ClosedAlbumIcon;
				return _closedRootNodeIcon;
			}
		}

		string _expandedRootNodeIcon;
		public string ExpandedRootNodeIcon
		{
			set
			{
				_expandedRootNodeIcon = value;
			}
			get
			{
				if (_expandedRootNodeIcon == null) return ExpandedAlbumIcon;
				return _expandedRootNodeIcon;
			}
		}

		string _categoryIcon;
		public string CategoryIcon
		{
			set
			{
				_categoryIcon = value;
			}
			get
			{
				return _categoryIcon;
			}
		}

		int _minimumRightsBits = 16;
		public int MinimumRightsBits
		{
			set
			{
				_minimumRightsBits = value;
			}
			get
			{
				return _minimumRightsBits;
			}
		}


		string _treeNodeProducer;
		public string TreeNodeProducer 
		{
			set 
			{
				_treeNodeProducer = value;
			}
			get 
			{
				// Both producer URLs default to blank.htm when they are null or empty.
				if (_treeNodeProducer == null || _treeNodeProducer.Length == 0) return "blank.htm"; 
				return _treeNodeProducer;
			}
		}


		string _albumPathProducer;
		public string AlbumPathProducer 
		{
			set 
			{
				_albumPathProducer = value;
			}
			get 
			{
				if (_albumPathProducer == null || _albumPathProducer.Length == 0) return "blank.htm"; 
				return _albumPathProducer;
			}
		}

		string _treeNodeStateImagePath;
		public string TreeNodeStateImagePath {
			set 
			{
				_treeNodeStateImagePath = value;
			}
			get 
			{
				return _treeNodeStateImagePath;
			}
		}

		int _rootAlbumID;
		public int RootAlbumID 
		{
			set 
			{
				_rootAlbumID = value;
			}
			get 
			{
				return _rootAlbumID;
			}
		}


		ImageStoreNET.CMS.Data.User _currentUser;
		protected ImageStoreNET.CMS.Data.User CurrentUser {
			get {
				if (_currentUser == null)
				{
					// Read once from the hosting page, and the cast throws InvalidCastException if
					// the page is not a BaseForm. UploadedFilesAlbum depends on this value.
					_currentUser = ((BaseForm)Page).CurrentUser;
				}
				return _currentUser;
			}
		}

		protected string AlbumIDParameter {
			get { return "albumId"; }
		}

		#endregion

		/// <summary>
		/// Wires the Load event to Page_Load before the base Init runs. Page_Load has an empty
		/// body, so loading adds no behaviour in this class.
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
			this.Load += new System.EventHandler(this.Page_Load);
		}

		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		
	}
}
