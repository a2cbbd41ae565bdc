/*
 * Edits the properties of one or more files chosen by imageId query parameters: it can move them
 * to another album, change their metadata values and add or remove categories. Lazy,
 * request-cached properties parse the ids, load the data objects, work out a common album id and
 * cache the albums the user may move from. On an EDIT or UPLOADALBUM command, CreateControls
 * builds album, metadata and category sections, each bound to every loaded file through a
 * MultiSourceInputControl. Saving, by button or toolBarAction=update, runs AddUpdate, which checks
 * Move and Change rights per file and applies only the changed values. AddUpdate then stores
 * messages and menu-reload flags in Session and redirects to this page, and the next
 * CreateControls shows and removes them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes;
using Se.AlteTec;
using Se.AlteTec.Web.UI;
using ImageStoreNET.Controls;

using EPiServer.DataAbstraction;

namespace ImageStoreNET.Edit
{
	/// <summary>
	/// Page class for the edit view; most state is built lazily per request from the query string,
	/// posted form fields and ViewState.
	/// </summary>
	public class EditImage : EditBaseForm
	{
        /// <summary>
        /// Holds -1 until DataObjectId finds an id in the request or in ViewState.
        /// </summary>
        private int _dataObjectId = -1;
        private DataObject _image = null;
        /// <summary>
        /// -1 makes AlbumId recompute its value; when no image or request value replaces it, it
        /// stays -1 and is worked out again on the next read.
        /// </summary>
        private int _albumId = -1;
        private Album _album = null;
        private MetaDataList _requestMetaData = null;
        private CategoryList _requestCategories = null;
        /// <summary>
        /// Set after a successful move or from Session; while it is not positive, the TargetAlbumID
        /// getter may fall back to a request value.
        /// </summary>
        private int _targetAlbumID = -1;

        /// <summary>
        /// 0 means not yet computed; IFrameHeight fills it on first read.
        /// </summary>
        private int _iFrameHeight = 0;


        protected System.Web.UI.WebControls.Label lblInformation;

        /// <summary>
        /// Translated confirmation text shown before a delete.
        /// </summary>
        public string DeleteImageConfirmMessage
        {
            get { return (TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/DeleteQuestion")); }
        }

		/// <summary>
		/// Album cache keyed by album id, filled by SourceAlbums and extended by GetSourceAlbum.
		/// </summary>
		private Hashtable _sourceAlbums = null;
        /// <summary>
        /// Rebuilt when null or empty, so if the user has Move rights nowhere the query runs on
        /// every read. The Contains check stops Hashtable.Add from throwing when GetAlbums returns
        /// the same id twice.
        /// </summary>
        private Hashtable SourceAlbums
        {
            get
            {
                if( _sourceAlbums == null || _sourceAlbums.Count == 0 ){
                    _sourceAlbums = new Hashtable();
                    AlbumList aList = DataFactory.Instance.GetAlbums( 0, CurrentUser, EffectiveAlbumRights.Move, true );
                    foreach( Album a in aList ){
                        if( !_sourceAlbums.Contains( a.Id ) ){
                            _sourceAlbums.Add( a.Id, a );
                        }
                    }
                }
                return _sourceAlbums;
            }
        }



        /// <summary>
        /// The request value always wins and is copied into ViewState, so later postbacks without
        /// the parameter still find the id. Only the first part of a comma list is used: "12,15"
        /// gives 12. Int32.Parse throws on a non-numeric value, and -1 is returned when neither
        /// source has an id.
        /// </summary>
        public int DataObjectId
        {
            get
            {
                if( Request[PARAMETER_IMAGEID] != null )
                {
                    _dataObjectId = Int32.Parse( Request[PARAMETER_IMAGEID].Split(',')[0] );
                    ViewState[PARAMETER_IMAGEID] = _dataObjectId;
                }
                else if( ViewState[PARAMETER_IMAGEID] != null )
                {
                    _dataObjectId = (int) ViewState[PARAMETER_IMAGEID];
                }
                return _dataObjectId;
            }
        }

        private int[] _dataObjectIds = null;
        /// <summary>
        /// Accepts either repeated parameters (?imageId=3&amp;imageId=4) or one comma-joined value
        /// (?imageId=3,4); both give {3, 4}. Only the query string is read, not posted form fields.
        /// With no parameter the result is an empty array, never null.
        /// </summary>
        protected int[] DataObjectIds
        {
            get
            {
                if( _dataObjectIds == null ){
                    string[] ids = Request.QueryString.GetValues( PARAMETER_IMAGEID );

                    // Splitting happens only when there is exactly one value; repeated parameters
                    // that contain commas are passed to ToInt32 whole.
                    if( ids != null && ids.Length == 1 && ids[0].IndexOf( "," ) > -1 ){
                        ids = ids[0].Split(',');
                    }

                    if (ids != null)
                    {
                        _dataObjectIds = new int[ids.Length];
                        for( int i = 0; i < ids.Length; i++ ){
                            _dataObjectIds[i] = StringUtil.ToInt32( ids[i] );
                        }
                    }else{
                        _dataObjectIds = new int[0];
                    }
                }
                return _dataObjectIds;
            }
        }

        /// <summary>
        /// Loads the single file for DataObjectId; if the lookup leaves the value null, the next
        /// read tries again.
        /// </summary>
        private DataObject Image
        {
            get
            {
                if( _image == null )
                {
                    DataFactory.Instance.GetDataObject( DataObjectId, out _image );
                }
                return _image;
            }
        }

        private DataObjectList _images = null;
        /// <summary>
        /// Keeps the order of DataObjectIds but skips ids whose lookup fails or returns null, so
        /// Images.Count can be smaller than DataObjectIds.Length.
        /// </summary>
        protected DataObjectList Images{
            get{
                if(_images == null){
                    _images = new DataObjectList();
                    int[] ids = DataObjectIds;
                    for(int i = 0; i < ids.Length; i++){
                        DataObject t;
                        if( DataFactory.Instance.GetDataObject( ids[ i ], out t ) && t != null ){
                            _images.Add( t );
                        }
                    }
                }
                return _images;
            }
        }

		private string _command = null;
		/// <summary>
		/// Lower-cased and never null (an empty string when the parameter is absent), so
		/// comparisons such as IsUploadAlbum cannot throw.
		/// </summary>
		private string Command
        {
			get
            {
				if( _command == null ){
					_command = Request[PARAMETER_COMMAND];
					if( _command == null ){
						_command = "";
                    }else{
						_command = _command.ToLower();
                    }
                }
                return _command;
			}
		}

        private bool IsUploadAlbum{
            get{
                return Command.Equals( "uploadalbum" );
            }
        }

        /// <summary>
        /// Resolves the album being edited. Outside upload mode, a positive albumid request value
        /// is returned at once. Otherwise the value comes from the images: one image gives its
        /// AlbumId, several in album 7 give 7, and a mix of albums 7 and 9 gives 0. With no images
        /// the value from the request, or -1 in upload mode, is kept.
        /// </summary>
        public int AlbumId
        {
            get
            {
                if( _albumId == -1 )
                {
                    if( IsUploadAlbum ){
                        _albumId = -1;

                    }else{
                        _albumId = StringUtil.ToInt32(Request["albumid"]);
                    }
                    if( _albumId > 0 ){
                        return _albumId;
                    }
                    if( Images.Count == 1 ){
                        _albumId = Images[ 0 ].AlbumId;
                        
                    }else if( Images.Count > 1 ){
                        _albumId = Images[ 0 ].AlbumId;                        
                        // Any image in a different album turns the result into 0, meaning mixed
                        // albums; the loop stops at the first mismatch.
                        for( int i = 1; i < Images.Count; i++ ){
                            if( Images[ i ].AlbumId != _albumId ){
                                _albumId = 0;
                                break;
                            }
                        }                      
                    }  
                }
                return _albumId;            
            }
        }

        private Album _selectedAlbum = null;
        /// <summary>
        /// Positive ids are looked up in the indexed tree under the root album, negative ids come
        /// from EditMainToolbar.GetSpecialAlbum, and 0 becomes a nameless placeholder album with id
        /// 0. A null lookup result is not cached, so it is looked up again on each read.
        /// </summary>
        protected Album SelectedAlbum{
            get{
                if( _selectedAlbum == null ){
                    if( SelectedAlbumID > 0 ){
                        _selectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum( SelectedAlbumID );
                    }else if( SelectedAlbumID < 0 ){
                        _selectedAlbum = EditMainToolbar.GetSpecialAlbum( SelectedAlbumID );
                    } else {
                        //this is the root album
                        _selectedAlbum = new Album( "", 0 );
                    }
                }
                return _selectedAlbum;
            }
        }

        /// <summary>
        /// Loads the album for AlbumId once per request with the listed rights flags;
        /// CreateControls uses it for the displayed name and TargetAlbumID for its root check.
        /// </summary>
        private Album Album
        {
            get
            {
                if( _album == null )
                {
                    _album = DataFactory.Instance.GetAlbum( AlbumId, CurrentUser, EffectiveAlbumRights.Folder | EffectiveAlbumRights.Change |  EffectiveAlbumRights.Move | EffectiveAlbumRights.Delete | EffectiveAlbumRights.IncludeGroup, false );
                }
                return _album;
            }
        }

        /// <summary>
        /// Decides whether the album section is shown. With one known source album it needs the
        /// Move right there; with images spread over several albums it returns true and leaves the
        /// checks to AddUpdate, per image. It also returns true when the source album cannot be
        /// found.
        /// </summary>
        private bool CanMoveFromCurrentAlbum{
            get{
                if( AlbumId > 0 ){
                    Album a = GetSourceAlbum( AlbumId );
                    if( a != null ){
                        return a.HasRight( EffectiveAlbumRights.Move );
                    }
                }else if( Images.Count > 0 ){
                    int firstAlbumId = Images[ 0 ].AlbumId;
                    for( int i = 1; i < Images.Count; i++ ){
                        if( Images[ i ].AlbumId != firstAlbumId ){
                            return true;
                        }
                    }
                    Album firstAlbum = GetSourceAlbum( firstAlbumId );
                    if( firstAlbum != null ){
                        return firstAlbum.HasRight( EffectiveAlbumRights.Move );
                    }
                }
                return true;
            }
        }

        private AlbumList _allowedMoveToAlbums = null;
        /// <summary>
        /// Albums the user may move into, sorted by translated path. When AlbumId is -1, an entry
        /// with id -1 is put at index 0 so that a move target of -1 can still be matched by
        /// GetAlbumById in AddUpdate.
        /// </summary>
        private AlbumList AllowedMoveToAlbums{
            get{
                if( _allowedMoveToAlbums == null )
                {
                    _allowedMoveToAlbums = DataFactory.Instance.GetAlbums( 0, CurrentUser, EffectiveAlbumRights.Move, true );
                    _allowedMoveToAlbums.SortByTranslatedPath();
                    if( AlbumId == -1 ){
                        Album a = new Album( TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/UploadAlbum", "Uploaded files"), AlbumId, 0, 0, null, null, null, (byte) 0, DataFactory.Instance.RootAlbum.Id, (byte) 14, 0L );
                        _allowedMoveToAlbums.Insert(0, a);
                    }
                }
                return _allowedMoveToAlbums;
            }
        }

        private AlbumList _originAlbums = null;
        /// <summary>
        /// One entry per distinct positive album holding the images, with the user's direct rights
        /// stored as a byte; images in special albums (id zero or below) add nothing.
        /// </summary>
        protected AlbumList OriginAlbums{
            get{
                if( _originAlbums == null ){
                    _originAlbums = new AlbumList();
                    foreach( DataObject d in Images ){
                        if( d.AlbumId > 0 && !_originAlbums.Contains( d.AlbumId, true ) ){
                            Album a = new Album( "", d.AlbumId );
                            a.Rights = (byte) DataFactory.Instance.GetDirectUserRights( a.Id, CurrentUser );
                            _originAlbums.Add( a );
                        }
                    }
                }
                return _originAlbums;
            }
        }

        /// <summary>
        /// True when the request carries pastedFiles, whatever its value.
        /// </summary>
        private bool IsMovingImages{
            get{
                bool isMoving = Request["pastedFiles"] != null;                
                return isMoving;
            }
        }

        private MetaDataList _albumMetaData = null;
        /// <summary>
        /// Chooses which metadata definitions to edit. A positive or -1 SelectedAlbumID uses that
        /// album's list; any other value takes the union of each image's album metadata, keeping
        /// the first entry per MetaDataId. For example, images whose albums define {1,2} and {2,3}
        /// give {1,2,3}. The result is sorted by translated name.
        /// </summary>
        private MetaDataList AlbumMetaData
        {
            get
            {
                if( _albumMetaData == null )
                {
                    _albumMetaData  = new MetaDataList();


                    if( SelectedAlbumID > 0 )
                    {
                        DataFactory.Instance.GetMetaDataForAlbum(SelectedAlbumID , _albumMetaData );
                    }
                    else if( SelectedAlbumID == -1 )
                    {
                        DataFactory.Instance.GetMetaDataForAlbum( SelectedAlbumID, _albumMetaData );
                    }
                    else
                    {
                        Hashtable metaDataIds = new Hashtable();

                        //multiple albums from archive or shoppingbasket
                        foreach( DataObject d in Images ){
                            foreach( MetaData md in d.AlbumMetaData ){
                                if( !metaDataIds.Contains( md.MetaDataId ) ){
                                    metaDataIds.Add( md.MetaDataId, md );
                                    _albumMetaData.Add( md );
                                }
                            }
                        }
                    }
                    _albumMetaData.SortByTranslatedName();
                }
                return _albumMetaData;
            }
        }

        private CategoryList _categories = null;
        /// <summary>
        /// Category list from DataFactory, sorted by translated name on first read.
        /// </summary>
        private CategoryList Categories
        {
            get
            {
                if( _categories == null )
                {
                    _categories = DataFactory.Instance.Categories;
                    _categories.SortByTranslatedName();
                }
                return _categories;
            }
        }

        /// <summary>
        /// Builds metadata values from posted fields named txtMeta_&lt;id&gt;, matched without
        /// regard to case: "txtMeta_12" gives id 12. "txtMetaValidation_12" does not match, because
        /// "V" follows "txtMeta". Ids without a definition in DataFactory.Instance.MetaData are
        /// dropped, and a later key with the same id overwrites the earlier value.
        /// </summary>
        private MetaDataList RequestMetaData
        {
            get
            {
                if( _requestMetaData == null )
                {
                    _requestMetaData = new MetaDataList();

                    string[] tmp = Request.Form.AllKeys;
                    for( int i = 0; i < tmp.Length; i++ )
                    {
                        System.Text.RegularExpressions.Match m;
                        m = System.Text.RegularExpressions.Regex.Match(tmp[i], @"^txtMeta_(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        if (m.Success) 
                        {
                            int metaDataId = Int32.Parse(m.Groups[1].Value);
                            MetaData metaData = _requestMetaData.GetMetaDataByMetaDataId( metaDataId );
                            if( metaData == null )
                            {
                                metaData = DataFactory.Instance.MetaData.GetMetaDataByMetaDataId( metaDataId );
                                if( metaData != null )
                                {
                                    _requestMetaData.Add( metaData );
                                }
                            }
                            if( metaData != null )
                            {
                                // The value is stored through the indexer with a null key, the
                                // same way RenderMetaData and AddUpdate assign metadata values.
                                metaData[null] = Request[ tmp[ i ] ];
                            }
                        }
                    }
                }
                return _requestMetaData;
            }
        }

        /// <summary>
        /// On postback, the ticked CategoryID checkboxes arrive as one form value that is passed to
        /// the CategoryList constructor; no ticked box gives an empty list, which makes
        /// ValidateForm fail. On first load, the current image's categories are used instead.
        /// </summary>
        private CategoryList RequestCategories
        {
            get
            {
                if( _requestCategories == null )
                {
                    if( Page.IsPostBack )
                    {
                        if( Request.Form["CategoryID"] != null )
                        {
                            _requestCategories = new CategoryList( Request.Form["CategoryID"] );
                        }
                        else
                        {
                            _requestCategories = new CategoryList();
                        }
                    }
                    else
                    {
                        _requestCategories = Image.Categories;
                    }
                }
                return _requestCategories;
            }
        }



        /// <summary>
        /// The album id which the user has chosen in the dropdown for moving the image
        /// </summary>
		protected int SelectedAlbumID{
			get{
				if( IsPostBack ){
					int sAlbumId = StringUtil.ToInt32( Request[ "selectedAlbumID" ] );
					if( sAlbumId == 0 ){
						sAlbumId = AlbumId;
					}			
					return sAlbumId;
				}else{
					return AlbumId;
				}
			}
		}

        /// <summary>
        /// With no positive stored value, the getter returns the album id parameter from the
        /// request, but only on postback, when Album has loaded, when Album is not the root and
        /// when the parameter is present. In every other case the stored value, -1 by default, is
        /// returned.
        /// </summary>
        private int TargetAlbumID{
            get{
                if( _targetAlbumID <= 0 && IsPostBack && Album != null && Album.Id != DataFactory.Instance.RootAlbum.Id && Request[PARAMETER_ALBUMID] != null ){
                    return StringUtil.ToInt( Request[PARAMETER_ALBUMID] );
                }
                return _targetAlbumID;
            }
            set{
                _targetAlbumID = value;
            }
        }



        /// <summary>
        /// Categories per row in RenderCategories; each category takes three cells, so a spacer row
        /// spans 9 columns.
        /// </summary>
        private const int NUM_OF_CATEGORY_COLS = 3;
        /// <summary>
        /// ID of the hidden album textbox; AddUpdate finds the chosen album by this same ID, so
        /// both uses must agree.
        /// </summary>
        private const string ALBUM_SELECT_ID = "selAlbums";

        #region Controls
        protected System.Web.UI.WebControls.Label Header;
        protected System.Web.UI.WebControls.Image ImageThumbnail;
        protected System.Web.UI.WebControls.Button btnDelete;
        protected System.Web.UI.WebControls.Button btnAddUpdate;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblName;
        protected System.Web.UI.WebControls.Label txtValidationError;
        protected System.Web.UI.HtmlControls.HtmlTableRow tblValidationError;
        protected System.Web.UI.WebControls.Label lblCategories;
		protected System.Web.UI.WebControls.DropDownList dd_albumList;
        protected System.Web.UI.WebControls.Panel pn_metaData;
		protected System.Web.UI.WebControls.Label lblMetaData;
        protected System.Web.UI.WebControls.Panel pnlEditImage;
        protected System.Web.UI.WebControls.Panel pnlSaveMessages;
		protected System.Web.UI.WebControls.Label lblPropertiesSavedMessage;
		protected System.Web.UI.WebControls.Label lblSaveToCompletePasteMessage;
		
		protected ImageStoreNET.Classes.Web.UI.Translate Translate1;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate2;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate4;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate3;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate5;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate6;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate7;
		protected ImageStoreNET.Classes.Web.UI.Translate Translate8;

        #endregion

        private string _mandatoryDataNotEnteredMessage = null;
        /// <summary>
        /// Translated once per request and reused.
        /// </summary>
        protected string MandatoryDataNotEnteredMessage
        {
            get
            {
                if( _mandatoryDataNotEnteredMessage == null ){
                    _mandatoryDataNotEnteredMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ValidationErrorMetaData");
                }
                return _mandatoryDataNotEnteredMessage;
            }
        }
        private string _noCategorySelectedMessage = null;
        protected string NoCategorySelectedMessage
        {
            get
            {
                if( _noCategorySelectedMessage == null ){
                    _noCategorySelectedMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ValidationErrorCategories");
                }
                return _noCategorySelectedMessage;
            }
        }

        /// <summary>
        /// More than three images get twice the icon thumbnail height; otherwise the small
        /// thumbnail height plus 10.
        /// </summary>
        protected int IFrameHeight
        {
            get
            {
                if( _iFrameHeight == 0 )
                {
                    _iFrameHeight = Images.Count > 3 ? DataFactory.Instance.IconThumbnailHeight * 2 : DataFactory.Instance.SmallThumbnailHeight + 10;
                }
                return _iFrameHeight;
            }
        }

        #region Paths
        private string _helpUrl = null;
        protected string HelpUrl
        {
            get
            {
                if( _helpUrl == null )
                {
                    _helpUrl = HelpBaseUrl + "FunctionHelp/EditProperties.htm";
                }
                return _helpUrl;
            }
        }

        private string _iFrameQueryString = null;
        /// <summary>
        /// Copies every query parameter except imageId, compared without regard to case, keeping
        /// repeated values, then adds each parsed id as its own imageId. Example:
        /// ?command=edit&amp;imageId=3,4 gives "?command=edit&amp;imageId=3&amp;imageId=4&amp;".
        /// The trailing "&amp;" is left in place.
        /// </summary>
        protected string IFrameQueryString
        {
            get
            {
                if( _iFrameQueryString == null )
                {
                    _iFrameQueryString = "?";

                    string[] allKeys = Request.QueryString.AllKeys;
                    for( int i = 0; i < allKeys.Length; i++ ){
                        if( allKeys[i] != null && !allKeys[i].ToLower().Equals( PARAMETER_IMAGEID.ToLower() ) ){
                            string[] values = Request.QueryString.GetValues( allKeys[i] );
                            if( values != null && values.Length > 0 ){
                                for ( int j = 0; j < values.Length; j++ ){
                                    _iFrameQueryString += allKeys[i] + "=" + values[j] + "&";
                                }
                            }
                        }
                    }

                    if( DataObjectIds != null ){
                        for( int i = 0; i < DataObjectIds.Length; i++ ){
                            _iFrameQueryString += "imageId=" + DataObjectIds[ i ] + "&";
                        }
                    }
                }
                return _iFrameQueryString;
            }
        }
        #endregion

        /// <summary>
        /// Gathers every failure before returning, so the user sees all missing fields at once. A
        /// field counts as mandatory only if the form posted its hidden
        /// txtMetaValidation_&lt;id&gt; marker, which RenderMetaData writes for editable required
        /// fields. Messages are joined with "&lt;br&gt;" and shown in the validation row.
        /// </summary>
        private bool ValidateForm()
        {
            bool success = true;
            string errorMessages = "";

            //Validate metadata
            foreach ( MetaData md in RequestMetaData)
            {
                //If it is a mandatory field, validate it
                if (Request["txtMetaValidation_" + md.MetaDataId] != null)
                {
                    //if left empty - fail.
                    if (md.Value.Length == 0)
                    {
                        success = false;
                        // A message specific to this metadata id is tried first; the null fallback
                        // lets a missing entry be detected, and the default template with $Heading
                        // replaced is used instead.
                        string translationString = TranslateClass.Translate( string.Concat( "/ImageStoreMetaDataValidationError/ErrorMessage[@metaDataId='", md.MetaDataId, "']"), null);

                        if( translationString == null ){
                            translationString = TranslateClass.Translate( "/ImageStoreMetaDataValidationError/DefaultMessage", "Missing value for metadata $Heading.");
                            translationString = translationString.Replace("$Heading", md.TranslatedName);
                        }
                        errorMessages += translationString + "<br>";
                    }
                }
            }

          
            //validate categories
            if (RequestCategories.Count == 0)
            {
                success = false;
                errorMessages += TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ValidationErrorCategories") + "<br>";
            }

            if (success)
            {
                tblValidationError.Visible = false;
                return true;
            }
            else
            {
                tblValidationError.Visible = true;
                txtValidationError.Text = errorMessages;
                return false;
            }
        }

        /// <summary>
        /// Renders the single-image metadata form for the given album's definitions. Each value
        /// comes from the posted RequestMetaData if present, otherwise from the image's stored
        /// metadata. Text fields go into one accumulated HTML string, while date fields need real
        /// DatePicker controls, so the HTML collected so far is flushed first to keep rows in
        /// order. Value types other than Date and Text get only their label.
        /// </summary>
        private void RenderMetaData(int albumId)
        {
            MetaDataList l = new MetaDataList();
            DataFactory.Instance.GetMetaDataForAlbum(albumId, l );
            // Loads the image's stored metadata so the fallback lookup below has values.
            DataFactory.Instance.PopulateMetaData(Image, true);

            // Insert values of the current metadataset into the one we are building

            for (int i = 0; i < l.Count; i++)
            {
                MetaData md = RequestMetaData.GetMetaDataByMetaDataId(l[i].MetaDataId);
                if (md != null)
                {
                    l[i][null] = md.Value;
                }
                else
                {
                    MetaData original = Image.MetaData.GetMetaDataByMetaDataId(l[i].MetaDataId);
                    if (original != null)
                    {
                        l[i][null] = original.Value;
                    }
                }
            }

            string html = "";
            pn_metaData.Controls.Clear();
            // The closing tags are appended in the loop step; after a DatePicker flush they land
            // at the start of the next literal and still close the date row.
            for (int i = 0; i < l.Count; i++, html += "</td>\n</tr>\n" )
            {
                MetaData md = l[i];

                html += "<tr>\n";

                html += "<td width=\"100\"><b>";
                // Read-only mandatory fields get no asterisk and no validation marker, so
                // ValidateForm never requires them.
                if (md.AlbumMustBeEntered || md.MustBeEntered)
                {
                    if (!md.MetaDataType.ReadOnly)
                    {
                        html += "*&nbsp;";
                        html += "<input type=\"Hidden\" name=\"txtMetaValidation_" + md.MetaDataId + "\" value=\"MustBeEntered\">\n";
                    }
                }
                html += Server.HtmlEncode( md.TranslatedName ) + ":</b></td>\n";

                html += "<td>";
                string v = md.Value;
                // A posted value overrides the stored one for editable fields, so the user's
                // typing is kept when the form is shown again after failed validation.
                if (!md.MetaDataType.ReadOnly && Request.Form[ "txtMeta_"+md.MetaDataId ] != null )
                {
                    v = Request.Form[ "txtMeta_"+md.MetaDataId ];
                }


				switch( md.MetaDataType.ValueType )
                {
                    case MetaDataTypeValueTypes.Date:
                    {
                        DatePicker dp = new DatePicker();

                        //Flush the current buidup of the control
                        if (html.Length > 0) {
                            pn_metaData.Controls.Add( new LiteralControl( html ) );
                            html = "";
                        }

                        pn_metaData.Controls.Add( dp );

                        dp.Date = Se.AlteTec.NullableDateTime.Parse( v );
                        dp.ID = "txtMeta_" + md.MetaDataId;
                        dp.Name = "txtMeta_" + md.MetaDataId;
                        dp.ReadOnly = md.MetaDataType.ReadOnly;
                        break;
                    }
                    case MetaDataTypeValueTypes.Text:
                    {
                        if (md.MetaDataType.ReadOnly)
                        {
                            html += Server.HtmlEncode( v );
                        }
                        else
                        {
                            html += "<input type=\"Text\" size=\"30\" maxlength=\"500\" name=\"txtMeta_" + md.MetaDataId + "\" value=\"" + Server.HtmlEncode( v ) + "\">";
                        }
                        break;
                    }
                }
			}
            // The last literal carries the final row's closing tags.
            pn_metaData.Controls.Add(new LiteralControl(html));
 
        }

        /// <summary>
        /// Sorts, flattens the album tree and lists only albums whose Rights byte has the Move bit
        /// set. With ShowSelected, the image's own album becomes the selection; otherwise the first
        /// item is selected.
        /// </summary>
        private void RenderAlbums( AlbumList albums, bool ShowSelected )
        {

            albums.SortByTranslatedName();
            
			AlbumList flatList = new AlbumList();
            MakeFlatList(albums, flatList);

			for( int i=0 ; i<flatList.Count ; i++){
				Album album =  flatList[i] as Album;
				// The bit test needs every bit of Move to be set, so other rights in the byte do
				// not matter.
				if( (album.Rights & (byte) EffectiveAlbumRights.Move) == (byte) EffectiveAlbumRights.Move )
				{
					dd_albumList.Items.Add( new ListItem( album.AlbumTranslatedPath, "" + album.Id ) );
					if(ShowSelected && album.Id == Image.AlbumId ){
						dd_albumList.SelectedIndex = dd_albumList.Items.Count - 1;
					}
				}
			}
			if( !ShowSelected ){
				dd_albumList.SelectedIndex = 0;
			}
        }

        /// <summary>
        /// Flattening is done by DataFactory.MakeFlatAlbumList, which fills flatList from the
        /// nested original list.
        /// </summary>
        private void MakeFlatList( AlbumList original, AlbumList flatList )
        {
            DataFactory.Instance.MakeFlatAlbumList( original, flatList );
        }

        /// <summary>
        /// Writes category checkboxes named CategoryID into one HTML table, three per row, ticked
        /// when RequestCategories contains the id. For 7 categories the loop ends with idx 7, and
        /// since 7 % 3 = 1 it pads (3 - 1) * 3 = 6 empty cells to fill the last row.
        /// </summary>
        private void RenderCategories()
        {
            CategoryList categories = DataFactory.Instance.Categories;
            lblCategories.Text = "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\"><tr>";

            categories.SortByTranslatedName();

            int idx = 0;
            for( ; idx < categories.Count; idx++ )
            {
                bool selected = RequestCategories.GetCategoryById( categories[ idx ].Id ) != null;

                // Starts a new row, plus a 5-pixel spacer row, before every third category except
                // the first.
                if( idx > 0 && idx%NUM_OF_CATEGORY_COLS == 0 )
                {
                    lblCategories.Text += "</tr><tr><td colspan=" + NUM_OF_CATEGORY_COLS*3 + " height=\"5\"></td></tr><tr>";
                }
			
                lblCategories.Text += "<td valign=\"top\"><input type=\"checkbox\" name=\"CategoryID\" value=\"" + categories[ idx ].Id + "\"" + ( selected ? " checked" : "" ) + "></td>";
                lblCategories.Text += "<td valign=\"top\">" + Server.HtmlEncode( categories[ idx ].TranslatedName ) + "</td><td>&nbsp;&nbsp;</td>";

            }
            if( idx%NUM_OF_CATEGORY_COLS != 0 )
            {
                for( int i = 0; i < ( NUM_OF_CATEGORY_COLS - idx%NUM_OF_CATEGORY_COLS ) * 3; i ++ )
                {
                    lblCategories.Text += "<td>&nbsp;</td>";
                }
            }
            lblCategories.Text += "</table>";
        }

        /// <summary>
        /// Fills the single-image form: metadata for the image's album, the category table and a
        /// dropdown of album children under the root, preselecting the image's album.
        /// </summary>
        private void FillImageData()
        {
            RenderMetaData( Image.AlbumId );
            RenderCategories();

            Album a = DataFactory.Instance.GetAlbum( 0, CurrentUser, EffectiveAlbumRights.Folder, true );
            RenderAlbums( a.ChildAlbums, true );
        }

		/// <summary>
		/// Wires Page_Load before the base init runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

        /// <summary>
        /// The translated template is tried first, and null signals a missing entry, falling back
        /// to the English text. Placeholders are then replaced, with both album names HTML-encoded.
        /// </summary>
        private string BuildTargetAlbumErrorMessage( int imageId, string oldAlbum, string targetAlbum ){
            string message = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ErrorNotMoveRightsInTargetAlbum", null);
            if( message == null ){
                message = "Image with id $imageid$, located in <B>$sourcedir$</B>, can not be moved. (You don't have Move-rights in <B>$targetalbum$</B>)";
            }
            return message.Replace("$imageid$", "" + imageId ).Replace("$sourcedir$", Server.HtmlEncode( oldAlbum ) ).Replace("$targetalbum$", Server.HtmlEncode( targetAlbum ) );
        }

        /// <summary>
        /// Same template approach, for a file whose current album grants no Move right.
        /// </summary>
        private string BuildSourceAlbumErrorMessage( int imageId, string albumName ){
            string message = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ErrorNotMoveRightsInSourceAlbum", null);
            if( message == null ){
                message = "Image with id $imageid$, located in <b>;$sourcedir$</b>;, can not be moved. (You don't have Move-rights in the current album)";
            }
            return message.Replace("$imageid$", "" + imageId ).Replace("$sourcedir$", Server.HtmlEncode( albumName) );
        }

        /// <summary>
        /// Same template approach, for a move refused by a total-size limit in the target album or
        /// one of its parents.
        /// </summary>
        private string BuilTargetAlbumFileSizeRestrictionErrorMessage( int imageId, string oldAlbum, string targetAlbum ){
            string message = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ErrorNotMoveAlbumSizeRestriction", null);
            if( message == null ){
                message = "File with id $imageid$, located in &lt;B&gt;$sourcedir$&lt;/B&gt;, can not be moved because of a total file size restriction in the target album ( &lt;B&gt;$targetalbum$&lt;/B&gt;)";
            }
            return message.Replace("$imageid$", "" + imageId ).Replace("$sourcedir$", Server.HtmlEncode( oldAlbum)).Replace("$targetalbum$", Server.HtmlEncode( targetAlbum) );
        }

		/// <summary>
        /// Initializes the controls on the to the page. This method should be called when the datasource has been initialized
        /// since the database will be queried for information about albums and metadata in the connected datasource.
		/// </summary>
        private void CreateControls() 
		{
			// An error message left by AddUpdate wins over the success flag; each is removed from
			// Session once shown, so it appears only once after the redirect. The error text is
			// inserted as markup because it contains <br> and <b> tags.
			string message = (string) Session["EditErrorMessage"];
			if( message != null ){
				pnlSaveMessages.Visible = true;
				pnlSaveMessages.Controls.Add( new LiteralControl( message ) );
				Session.Remove( "EditErrorMessage" );

			}else{
				pnlSaveMessages.Visible = false;
				if( Session[ "EditSuccessMessage" ] != null ){
					lblPropertiesSavedMessage.Visible = true;
					lblPropertiesSavedMessage.Controls.Clear();
					lblPropertiesSavedMessage.Controls.Add( new LiteralControl( Server.HtmlEncode( TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/MessagePropertiesAreSaved") ) ) );
					Session.Remove( "EditSuccessMessage" );
				}else{
					lblPropertiesSavedMessage.Visible = false;
				}
			}

			// A pastedFiles parameter means the files were pasted and are not final until saved,
			// so the hint to save is shown.
			if( Request[ "pastedFiles" ] != null ){
				lblSaveToCompletePasteMessage.Visible = true;
			}else{
				lblSaveToCompletePasteMessage.Visible = false;
			}

            //the menu is reloaded by calling javascript. This is done when a file is moved or an edit action is performed
            if (Session["ReloadMenu"] != null)
            {
				// After a move, the target album from Session replaces the current one:
				// TargetAlbumID is set and the SelectedAlbum and AlbumId caches are reset, so the
				// form shows the new album.
				if( Session[ "TargetAlbumID" ] != null ){
                    int ta = StringUtil.ToInt( Session[ "TargetAlbumID" ].ToString() );
					Session.Remove( "TargetAlbumID" );
					if( ta > 0 ){
						TargetAlbumID = ta;
						_selectedAlbum = null;
						_albumId = ta;
					}
				}


                Controls.Add(new LiteralControl( GetReloadMenuScript() ));
                Session.Remove("ReloadMenu");
                // No name update script is written when the target album cannot be found in the
                // tree.
                Album a = DataFactory.Instance.RootAlbum.GetIndexedAlbum(TargetAlbumID);

                if (a != null)
                {
                    Controls.Add(new LiteralControl("\r\n<script language='JavaScript'>\r\nparent.frames[ 'ivToolbarFrame' ].updateAlbumName( '" + Server.HtmlEncode(a.TranslatedName) + "' );\r\n</script>\r\n"));
                }
            }

			pnlEditImage.Visible = true;

			HtmlTable mTable = new HtmlTable();
			mTable.Width = "100%";
			mTable.Border = 1;

			HtmlTableRow tr;
			HtmlTableCell td;
			
			// ---
			// append javascript objects for maintaining form states.
			// ---
			foreach( DataObject image in Images ){
				LiteralControl li = new LiteralControl();
				li.Text = "<span " + ImageStoreNET.Controls.ShowImagesControl.GetControlAttributes( image, false ) + " style=\"display: none\"";
				li.Text += " AlbumRights=\"" + this.GetAlbumRights( CurrentUser, image ) + "\"";
				li.Text += "></span>";
				Controls.Add( li );
			}
			

			// ---
			// Edit album
			// ---
			if( CanMoveFromCurrentAlbum ){
				tr = new HtmlTableRow();
				td = new HtmlTableCell();
				td.Attributes.Add( "class", "IV-SectionHeading" );
				td.InnerHtml = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/ImageListHeadingAlbum" );
				tr.Cells.Add(td);
				mTable.Rows.Add(tr);

				// Hidden field holding the chosen album id; the browse button's script writes into
				// it through its ClientID.
				TextBox albumSelect = new TextBox();
				albumSelect.Style.Add("display", "none");
				albumSelect.Attributes.Add("albumValueInput", "true");
				albumSelect.ID = ALBUM_SELECT_ID;

				tr = new HtmlTableRow();
				td = new HtmlTableCell();
				{
					Panel albumControlPanel = new Panel();

					// Shows SelectedAlbum's name; if that is null, the Album name, unless Album is
					// the root or missing, in which case nothing.
					albumControlPanel.Controls.Add( new LiteralControl( (SelectedAlbum == null ? 
						(Album == null ? "" : ( Album.Id == DataFactory.Instance.RootAlbum.Id ? "" : Server.HtmlEncode(Album.TranslatedName) ) ) : Server.HtmlEncode(SelectedAlbum.TranslatedName) ) ) );
					albumControlPanel.Controls.Add( albumSelect );

					albumControlPanel.Controls.Add(new LiteralControl( "&nbsp;<input title=\"" + EPiServer.Global.EPLang.TranslateFallback("/ImageStoreEPi/EditImageStore/EditImage/BrowseForNewAlbumTooltip", "Browse for new album...") + "\" type=\"button\" value=\"...\" onclick=\"browseForAlbum(this, this.form, '" + albumSelect.ClientID+ "')\">" ));
					// Binds the hidden field to each image's AlbumId, so AddUpdate can tell from
					// HasChanged and NewValueAsInt whether a new album was picked.
					mcAlbum = new MultiSourceInputControl();
					mcAlbum.TargetControl = albumControlPanel;
					mcAlbum.AddMultiSourceControl( albumSelect, "AlbumId" );
					mcAlbum.DataSource = this.Images;

					td.Controls.Add( mcAlbum );
				}
				tr.Cells.Add(td);
				mTable.Rows.Add(tr);
			}


			// ---
			// Edit metadata
			// ---
			tr = new HtmlTableRow();
			td = new HtmlTableCell();
			td.Attributes.Add( "class", "IV-SectionHeading" );
			td.InnerHtml = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/MetadataHeading" );
			tr.Cells.Add(td);
			mTable.Rows.Add(tr);
			
			tr = new HtmlTableRow();
			td = new HtmlTableCell();
			{
				Panel mdPanel = new Panel();
				{
					HtmlTable metaDataTable = new HtmlTable();
					mcMeta = new MultiSourceInputControl();
					mcMeta.TargetControl = mdPanel;
					
					mcMeta.DataSource = this.Images;
					
					
					// One row per metadata definition: a mandatory asterisk cell, the name, and a
					// DatePicker for dates or a TextBox otherwise.
					foreach( MetaData md in this.AlbumMetaData )
					{
						HtmlTableRow mdrow = new HtmlTableRow();
						metaDataTable.Rows.Add( mdrow );
						HtmlTableCell metaDataColumn = new HtmlTableCell();
						
						if( md.MustBeEntered || md.AlbumMustBeEntered ){
							metaDataColumn.InnerHtml = "*";
						}else{
							metaDataColumn.InnerHtml = "&nbsp;";
						}
						mdrow.Cells.Add( metaDataColumn );

						metaDataColumn = new HtmlTableCell();
						metaDataColumn.InnerHtml = Server.HtmlEncode( md.TranslatedName );
						mdrow.Cells.Add( metaDataColumn );

						metaDataColumn = new HtmlTableCell();
						WebControl fieldControl;
						switch( md.MetaDataType.ValueType ){
							case MetaDataTypeValueTypes.Date : {
								fieldControl = new DatePicker();
								break;
							}
							case MetaDataTypeValueTypes.Text : {
								fieldControl = new TextBox();
								break;
							}
							default : {
								fieldControl = new TextBox();
								break;
							}
						}
						 
						if( md.MustBeEntered || md.AlbumMustBeEntered ){
							fieldControl.Attributes.Add( "required", "true" );
						}

						// The control ID is the bare metadata id, which AddUpdate uses to look the
						// pair up; on postback AlbumMetaData has to yield the same ids for the
						// lookups to line up.
						fieldControl.ID = "" + md.MetaDataId;
						metaDataColumn.Controls.Add(fieldControl);

						// The member path names the value of this metadata id on each bound image.
						mcMeta.AddMultiSourceControl( fieldControl, "MetaData.GetMetaDataByMetaDataId(" + md.MetaDataId + ").Value" );
						
						mdrow.Cells.Add( metaDataColumn );
					} 
					mdPanel.Controls.Add( metaDataTable );
					td.Controls.Add( mcMeta );

					tr.Cells.Add(td);
					mTable.Rows.Add(tr);


					// ---
					// Edit categories
					// ---
					tr = new HtmlTableRow();
					td = new HtmlTableCell();
					td.Attributes.Add( "class", "IV-SectionHeading" );
					td.InnerHtml = TranslateClass.Translate( "/ImageStoreEPi/EditImageStore/ShowImage/CategoriesHeading" ) + "<b>*</b>";
					tr.Cells.Add(td);
					mTable.Rows.Add(tr);
					
					
					{
						Panel categoryPanel = new Panel();
						categoryPanel.Attributes.Add( "CategoryPanel", "true" );
						categoryPanel.Attributes.Add( "id", "CategoryPanel" );
						mcCategory = new MultiSourceInputControl();
						mcCategory.TargetControl = categoryPanel;
						
						mcCategory.DataSource = this.Images;
						
						HtmlTable catTable = new HtmlTable();
						{
							HtmlTableRow catrow = new HtmlTableRow();
							catTable.Rows.Add( catrow );
							
							// With maxCols 0, currentCol becomes 1 after each category, which is
							// greater than 0, so every category gets its own row and a final empty
							// row is added.
							int maxCols = 0;
							int currentCol = 0;
							foreach( Category cat in this.Categories )
							{
								HtmlTableCell col = new HtmlTableCell();
								col.InnerHtml = Server.HtmlEncode( cat.TranslatedName );
								catrow.Cells.Add( col );
								col = new HtmlTableCell();
								CheckBox catSelect = new CheckBox();
								catSelect.ID = "" + cat.Id;
								col.Controls.Add(catSelect);
								// A checkbox is bound to whether each image's categories contain
								// this id.
								mcCategory.AddMultiSourceControl( catSelect, "Categories.GetCategoryById(" + cat.Id + ").Id" );
									
								catrow.Cells.Add( col );			

								currentCol ++;
								if( currentCol > maxCols ){
									currentCol = 0;
									catrow = new HtmlTableRow();
									catTable.Rows.Add( catrow );
								}
							}
							categoryPanel.Controls.Add( catTable );
							
							
							tr = new HtmlTableRow();
							td = new HtmlTableCell();
							td.Controls.Add( mcCategory );
							tr.Cells.Add(td);
							mTable.Rows.Add(tr);
							
							
							pnlEditImage.Controls.Add( mTable );
							// Binding runs after the whole table is built, so the controls receive
							// the images' current values.
							this.Page.DataBind();
						}
					}
				}
			}
		}
        
		/// <summary>
		/// Applies the album move, metadata and category changes as three independent steps, each
		/// run only when its bound control reports a change. Moves run first and record moved ids,
		/// so the later steps skip the source-album Change check for those files. Per-file refusals
		/// are collected as messages while the other files are still processed.
		/// </summary>
		private void AddUpdate()
		{
			/// ---
			/// ASYNCRONOUS FORM POST
			/// ---
			
			// form needs to be submitted contanst as form input.
			this.pnlSaveMessages.Visible = true;
			
			// form post to single image
			
			bool updated = false;
			// Only a successful move sets this, which requests a menu reload.
			bool updateNavigationNeccessary = false;
			Hashtable movedImages = new Hashtable();

			string errorMessages = "";

			// ---
			// Is the album image(s) to be moved? And has the form really been changed?
			// ---
			if( mcAlbum != null  && mcAlbum.HasChanged ){
				ControlValueMemberPair albumSelector = mcAlbum.GetControlValueMemberByControlID( ALBUM_SELECT_ID );

				// only root is changed
				Album targetAlbum = this.AllowedMoveToAlbums.GetAlbumById( albumSelector.NewValueAsInt, true );
				if( targetAlbum != null && targetAlbum.Id != DataFactory.Instance.RootAlbum.Id ){
					this.TargetAlbumID = targetAlbum.Id;

					/// perhaps folders aren't movable. 
					foreach ( DataObject image in this.Images ){
						// Files already in the target album are left alone.
						if( image.AlbumId != this.TargetAlbumID ){

							Album currentParentAlbum = this.GetSourceAlbum( image.AlbumId );
							// Files in album -1 skip the source check; any other file needs a
							// known source album with the Move right, or it gets a message and is
							// skipped.
							if( image.AlbumId != -1 ){
								if( currentParentAlbum == null || !currentParentAlbum.HasRight( EffectiveAlbumRights.Move ) ){
									// current parent album is archive or shopping album. An error message should be dispatched.
									string curAlbumString;
									if( currentParentAlbum == null ){
										curAlbumString = image.TranslatedAlbumName;
									}else{
										curAlbumString = currentParentAlbum.AlbumTranslatedPath;
									}

									errorMessages += this.BuildSourceAlbumErrorMessage( image.Id, curAlbumString ) + "<br>";
									continue;
								}
							}
							
							// The size limit is checked only when DataFactory has album size
							// restriction enabled and the Move right check passed.
							if( !targetAlbum.HasRight( EffectiveAlbumRights.Move ) ){
								// error in user rights. Effective right in target album
								string targetString = targetAlbum.AlbumTranslatedPath;
				
								errorMessages += this.BuildTargetAlbumErrorMessage( image.Id, currentParentAlbum.AlbumTranslatedPath, targetString) + "<br>";
							}else if( DataFactory.Instance.EnableAlbumSizeRestriction && !this.FileRestrictionOKToMoveImage( targetAlbum, image ) ){
								// album restriction in target album. (total file size)

								Album parentAlbum = ( currentParentAlbum == null ? EditMainToolbar.GetSpecialAlbum( image.AlbumId ) : currentParentAlbum );
								
								errorMessages += this.BuilTargetAlbumFileSizeRestrictionErrorMessage( image.Id, parentAlbum.AlbumTranslatedPath, targetAlbum.TranslatedName ) + "<br>";
							}else{
								// successfull move
								DataFactory.Instance.MoveImage( image.Id, this.TargetAlbumID );
								movedImages[ image.Id ] = true;
								updated = true;
								// These Session values make the redirected request reload the menu
								// and switch to the target album in CreateControls.
								Session[ "ReloadMenu" ] = "true";
								Session[ "TargetAlbumID" ] = TargetAlbumID;
								updateNavigationNeccessary = true;
							}
						}
					}
				}
			}		

			// ---
			// metadata
			// ---
			if( mcMeta.HasChanged ){
				// Only changed fields are collected, as fresh MetaData objects holding just an id
				// and value, and the same list is written to every file.
				MetaDataList metaData = new MetaDataList();
				foreach( MetaData md in this.AlbumMetaData ){
					ControlValueMemberPair cvMemberPair = this.mcMeta.GetControlValueMemberByControlID( md.MetaDataId );
					if( cvMemberPair.HasChanged ){
						MetaData iMeta = new MetaData();
						iMeta.MetaDataId = md.MetaDataId;
						iMeta[null] = cvMemberPair.NewValue;
						metaData.Add( iMeta );				
					}
				}
				
				// This must be done for every image in case it has been multiselected. They might all have different checks.
				foreach( DataObject image in this.Images ){
					// check if the image is moved. If it was moved, metadata must be edited in the new album, If so, this operation is not necessary
					if( !movedImages.Contains( image.Id ) && image.AlbumId > 0 ){ // a moved image can not come from the root
						Album currentParentAlbum = this.GetSourceAlbum( image.AlbumId );
						if( !currentParentAlbum.HasRight( EffectiveAlbumRights.Change ) ){
							//error in user rights.
							errorMessages += "MetaDate for image with id " + image.Id + ", located in <b>"+ ( currentParentAlbum.AlbumTranslatedPath ) + "</b>, can not be updated. (You don't have Change-rights in the current album)<br>";
							continue;
						}
					}

					DataFactory.Instance.UpdateImageMetadata( image.Id, metaData );
					updated = true;
				}
			}

			// ---
			// categories
			// ---
			if( mcCategory.HasChanged ){
				// Builds the change as a difference: a checkbox whose new value is "checked" is
				// added, any other changed box is removed. Applied to a file with {A,B}, adding C
				// and removing B gives {A,C}, and unchanged categories are kept.
				CategoryList addList = new CategoryList();
				CategoryList removeList = new CategoryList();


				foreach( Category c in this.Categories ){
					ControlValueMemberPair cvMemberPair = this.mcCategory.GetControlValueMemberByControlID( c.Id );
					if( cvMemberPair.HasChanged ){
						if( cvMemberPair.NewValue.Equals( "checked" ) ){
							addList.Add( c );
						}else{
							removeList.Add( c );
						}
					}
				}

				foreach( DataObject image in this.Images ){
					if( !movedImages.Contains( image.Id ) ){
						// check if the image is moved. If it was moved, categories must be edited in the new album, If so, this operation is not necessary
						Album sourceAlbum = this.GetSourceAlbum( image.AlbumId );
						// A source album that cannot be resolved skips the check, and the file is
						// updated.
						if( sourceAlbum != null && !sourceAlbum.HasRight( EffectiveAlbumRights.Change ) ){
						//error in user rights.
							errorMessages += "Categories for image with id " + image.Id + ", located in <b>"+ ( sourceAlbum.AlbumTranslatedPath ) + "</b>, can not be updated. (You don't have Change-rights in the current album)<br>";
							continue;
						}
					}
												
					foreach( Category c in removeList ){
						int idx = image.Categories.GetIndexById( c.Id );
						if( idx > -1 ){
							image.Categories.RemoveAt( idx );
						}
					}
					
					foreach( Category c in addList ){
						if( image.Categories.GetIndexById( c.Id ) == -1 ){
							image.Categories.Add( c );
						}                        
					}
					// The whole resulting list is saved for the file.
					DataFactory.Instance.UpdateImageCategories( image.Id, image.Categories );
					updated = true;
				}
			}
				
			if( updated ){
				DataFactory.Instance.RootAlbum = null;
                
				
				foreach ( DataObject image in Images ){
					// Every file in Images is announced, not only those actually changed.
					DataFactory.Instance.NotifyListeners( CachUpdateTypes.File, image.Id );
				}
				
                if (updateNavigationNeccessary)
                {
					Session.Add("ReloadMenu", true );
                }
			}

			/// -- setting up a language aware message
			if( errorMessages.Length > 0 ){
				// Read and removed by CreateControls on the redirected request.
				Session.Add( "EditErrorMessage", errorMessages );
			}else{
                Session.Add("EditSuccessMessage", true);

            }

			// Rebuilds the query string without pastedFiles, so the redirected GET does not show
			// the paste hint again. For example, ?command=edit&pastedFiles=1&imageId=3 becomes
			// command=edit&imageId=3&.
			string qs = "";
			string[] allKeys = Request.QueryString.AllKeys;
			for( int i = 0; i < allKeys.Length; i++ ){
				if( allKeys[i] != null && allKeys[i].ToLower().Equals( "pastedfiles" ) ){// pasteFiles. part of a post event and sould not be added to a get event.
					continue;
				}
				string[] values = Request.QueryString.GetValues( allKeys[i] );
				foreach( string v in values ){
					qs += allKeys[i] + "=" + v + "&";
				}
			}
		   
			//Redirect to album page
			string url = this.Request.Path + "?" + qs;
			// Redirect without ending the response, so page processing continues after this call.
			Response.Redirect ( url, false );
		}

        /// <summary>
        /// Checks if image restriction in targetalbum allows this image to be moved there.
        /// </summary>
        /// <param name="targetAlbum"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool FileRestrictionOKToMoveImage(Album targetAlbum, DataObject file)
        {
			long fileSize = file.PhysicalFileSize;
            Album aTmp = targetAlbum;
            while (aTmp != null)
            {

                if (aTmp.FileSizeRestriction > 0)
                {
					long currentSize = aTmp.TotalPhysicalSize;
                    //Now check if the new image would exceed the restriction
                    if ( (currentSize + fileSize) > aTmp.FileSizeRestriction)
                    {

                        //image.AlbumId == 0 may occur when the image resides in a root album
                        if (file.AlbumId > 0 && HasSameParent(aTmp, DataFactory.Instance.RootAlbum.GetIndexedAlbum(file.AlbumId), targetAlbum))
                        {
                            return true;
                        }

                        return false;
                    }

                }

                //reset the loop
                if (aTmp.ParentAlbumId > 0)
                {
                    // Climbs to the parent; a non-positive ParentAlbumId ends the walk.
                    aTmp = aTmp.ParentAlbum;
                }
                else
                {
                    aTmp = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the given albums have the same parent.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private bool HasSameParent(Album parent, Album source, Album target)
        {
            //if either of the albums are the same as the current - then they both have the same parent.


            if (source.Id == parent.Id || source.Id == target.Id)
            {
                return true;
            }


            if (parent.ChildAlbums.GetAlbumById(source.Id, true) != null && parent.ChildAlbums.GetAlbumById(target.Id, true) != null)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Deletes only the single Image. On success it redirects to ShowImages for the image's
		/// album and asks it to reload that album in the menu; Redirect with true ends the
		/// response. On failure nothing is shown and the page renders as usual.
		/// </summary>
		private void DeleteImage()
		{
			// ---
			// REMOVE IMAGE
            // ---
			bool success = DataFactory.Instance.DeleteDataObject(this.Image.Id, this.CurrentUser );
            if (success)
            {
                //Redirect to album page
                Response.Clear();

                UriUtil parameters = new UriUtil( "ShowImages.aspx" );

                parameters[ PARAMETER_ALBUMID ] = "" + Image.AlbumId;
                parameters[ PARAMETER_RELOADMENUALBUM ] = "" + Image.AlbumId;

				AppendNeccessaryParametersToUrl( parameters );

                Response.Redirect( parameters.ToString(), true );
            }
		}

        /// <summary>
        /// Checks the cache first, then the indexed tree under the root, caching what it finds; an
        /// id not found is not cached and returns null. Albums added from the tree may lack Move
        /// rights, so callers still test HasRight.
        /// </summary>
        private Album GetSourceAlbum( int albumId ){
            Album a = (Album) SourceAlbums[ albumId ];
            if( a == null ){
			    a = DataFactory.Instance.RootAlbum.GetIndexedAlbum( albumId );
                if( a != null ){
                    SourceAlbums.Add( a.Id, a );
                }
            }
            return a;
        }


		/// <summary>
		/// Without a target album the menu frame is simply reloaded. Otherwise its URL is rebuilt:
		/// existing parameters are kept except any containing the reload-album name, "1=1" comes
		/// first so each later part can start with "&amp;", and the target id is added. For
		/// example, menu.aspx?a=1 with target 9 gives menu.aspx?1=1&amp;a=1&amp;reloadMenuAlbum=9.
		/// </summary>
		private string GetReloadMenuScript()
		{
			if( TargetAlbumID <= 0 ){
				return "<script language=\"JavaScript\">window.parent.parent.frames[\"IS_Menu\"].document.location.reload();</script>";
			}

			StringBuilder script = new StringBuilder( @"<script language=""JavaScript"">" );
			script.Append(@"
var menuURL = '' + window.parent.parent.frames[""IS_Menu""].document.location;
var menuQueryString = false;
if( menuURL.indexOf( '?' ) > -1 ){
	menuQueryString = menuURL.substring( menuURL.indexOf( '?' ) + 1 );
	menuURL = menuURL.substring( 0, menuURL.indexOf( '?' ) );
}
menuURL += '?1=1';
if( menuQueryString ){
	var qs = menuQueryString.split( '&' );
	if( qs && qs.length > 0 ){
		for( var i = 0; i < qs.length; i++ ){
			var tmp = qs[ i ];
			if( tmp ){
				tmp = tmp.toLowerCase();
				if( tmp.indexOf( '" + PARAMETER_RELOADMENUALBUM.ToLower() + @"' ) == -1 ){
					menuURL += '&' + qs[ i ];
				}
			}
		}
	}
}
menuURL += '&reloadMenuAlbum=" + TargetAlbumID + @"';
window.parent.parent.frames[""IS_Menu""].document.location = menuURL;
" );
			script.Append("</script>");
            return script.ToString();
		}


		/// <summary>
		/// Only Page_Load is attached to an event here.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new EventHandler(this.Page_Load);
		}

        /// <summary>
        /// Created in CreateControls and read in AddUpdate; mcAlbum stays null when the album
        /// section is not built.
        /// </summary>
        private MultiSourceInputControl mcAlbum;
		private MultiSourceInputControl mcMeta;
		private MultiSourceInputControl mcCategory;

        /// <summary>
        /// A positive album gives the user's direct rights. Albums -1, -2 and -3 grant fixed flag
        /// sets only when the matching upload, archive-change or shopping right has a positive
        /// value: Change, Move, Delete and IncludeGroup for -1, the same plus Folder for the
        /// others. Any other album id gives 0.
        /// </summary>
        private int GetAlbumRights( ImageStoreNET.CMS.Data.User user , DataObject image ){
            int albumRights = 0;

            if( image.AlbumId > 0 ){
                albumRights = DataFactory.Instance.GetDirectUserRights(image.AlbumId , CurrentUser);
            }else if( image.AlbumId == -1 ){
                Rights r = DataFactory.Instance.GetEffectiveRights( RightsType.UploadAlbumRight, user );
                if( r != null && r.Value > 0 ){
                    albumRights = (int) ( EffectiveAlbumRights.Change | EffectiveAlbumRights.Move | EffectiveAlbumRights.Delete | EffectiveAlbumRights.IncludeGroup );
                }
            }else if( image.AlbumId == -2 ){
                Rights r = DataFactory.Instance.GetEffectiveRights( RightsType.ArchiveAlbumChange, user );
                if( r != null && r.Value > 0 ){
                    albumRights = (int) ( EffectiveAlbumRights.Folder | EffectiveAlbumRights.Change | EffectiveAlbumRights.Move | EffectiveAlbumRights.Delete | EffectiveAlbumRights.IncludeGroup );
                }
            }else if( image.AlbumId == -3 ){
                Rights r = DataFactory.Instance.GetEffectiveRights( RightsType.ShoppingAlbumRight, user );
                if( r != null && r.Value > 0 ){
                    albumRights = (int) ( EffectiveAlbumRights.Folder | EffectiveAlbumRights.Change | EffectiveAlbumRights.Move | EffectiveAlbumRights.Delete | EffectiveAlbumRights.IncludeGroup );
                }
            }
            return albumRights;
        }

		private void Page_Load(object sender, EventArgs e)
		{
            // A nonzero ReloadMenuAlbum makes the page write a script that points the menu frame
            // at that album and reloads this page in edit mode for it.
            if( ReloadMenuAlbum != 0 ){
                // There shouldn't be a querystring on a post event - to ever have to do this
                string queryString = "?";
                string[] allKeys = Request.QueryString.AllKeys;
                for( int i = 0; i < allKeys.Length; i++ ){
                    if( allKeys[i] != null ){
                        string a = allKeys[i].ToLower();
                        // These parameters are not copied, because the reload URL sets command,
                        // albumId and ApplicationMode itself.
                        if( a.Equals( "showpage" ) || a.Equals(PARAMETER_COMMAND) || a.Equals( PARAMETER_RELOADMENUALBUM.ToLower() ) || a.Equals( PARAMETER_APPLICATIONMODE.ToLower() ) || a.Equals( "imagescope" ) ){
                            //don't copy
                        }else{
                            queryString += Server.UrlEncode( allKeys[i] ) + "=" + Server.UrlEncode( Request.QueryString[ allKeys[i] ] ) + "&";
                        }
                    }
                }

                queryString += "command=edit&albumId=" + ReloadMenuAlbum + "&";
                
                int localAppMode = StringUtil.ToInt( Request.QueryString[PARAMETER_APPLICATIONMODE] );

                string menuURL = AppendNeccessaryParametersToUrl( "menu2.aspx?reloadMenuAlbum=" + ReloadMenuAlbum );
                UriUtil menuParameters = new UriUtil( menuURL );
                // The server-built menu URL drops ApplicationMode; the script adds the mode read
                // from the menu frame's current location.
                menuParameters[ PARAMETER_APPLICATIONMODE ] = null;
                menuURL = menuParameters.ToString();

                // If the top frame's mode has the ShowingAlbums bit, the local mode gains the
                // upload, add-album, add-category and caddy flags and loses paste, before both
                // frames are navigated.
                string s = @"<script language='JavaScript'>
	var localAppMode = " + localAppMode + @";
	var topAppMode = parent.getTopApplicationMode();
	if( (topAppMode&" + (int) AppModes.ShowingAlbums + @") == " + (int) AppModes.ShowingAlbums + @" ){
		localAppMode |= " + (int) ApplicationModes2.uploadAllowed + @";
		localAppMode |= " + (int) ApplicationModes2.uploadInCurrentAlbumAllowed + @";
		localAppMode |= " + (int) ApplicationModes2.addAlbumAllowed + @";
		localAppMode |= " + (int) ApplicationModes2.addCategoryAllowed + @";
		localAppMode |= " + (int) ApplicationModes2.caddyActionsAllowed + @";
		localAppMode = localAppMode &~ " + (int) ApplicationModes2.paste + @";
	}
	var menuAppMode = parent.parseForApplicationMode( window.parent.parent.frames['IS_Menu'].document.location );
	window.parent.parent.frames['IS_Menu'].document.location = '" + menuURL + @"&ApplicationMode=' + menuAppMode;
	location = 'EditImage.aspx" + queryString + @"ApplicationMode=' + localAppMode;
</script>";
                Response.Write( s );

            }

			string command;

            if( !IsPostBack ){
			    // Upper-cased here, unlike the lower-cased Command property, and kept in ViewState
			    // so postbacks still know the command.
			    command = Request.QueryString["Command"].ToString().ToUpper();

			    ViewState.Add("Command", command );
            }else{
                command = ViewState["Command"].ToString();
            }

            switch( command )
            {
                case "EDIT":
                case "UPLOADALBUM":
                {
                    // An empty id list shows a notice instead of the form.
                    if( DataObjectIds.Length == 0){
                        pnlEditImage.Visible = true;
                        pnlEditImage.Controls.Add( new LiteralControl( "<b>No image(s) selected for editing</b>") );
                    }else if( DataObjectIds.Length != -1 ){
                        // Runs on postbacks as well, so the dynamic controls exist again before
                        // AddUpdate reads their posted values.
                        CreateControls();
                    }
                    break;
                }
            }
		}
        private void btnDelete_Click(object sender, System.EventArgs e)
        {
			DeleteImage();
        }

        /// <summary>
        /// With an id, upload mode returns to the upload view of ShowImages and any other mode to
        /// the single-image view; without an id, a blank page is shown.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            if( DataObjectId > 0 )
            {
				if( this.ViewState["Command"].ToString().ToUpper() == "UPLOADALBUM" ){
					Response.Redirect( "ShowImages.aspx?mode=upload" );
				}else{
                    Response.Redirect("ShowImage.aspx?imageId=" + DataObjectId);
                }
            }
            else
            {
                
                Response.Redirect("blank.htm");
            }
        }


		private void btnAddUpdate_Click( object sender, System.EventArgs e){
			AddUpdate();
		}

		/// <summary>
		/// Lets the toolbar trigger a save or delete through toolBarAction, after Page_Load has
		/// rebuilt the controls. The value is lower-cased first, so only a lower-case
		/// COMMAND_DELETE can match.
		/// </summary>
		protected override void OnPreRender( EventArgs e ){
			string toolBarAction = this.Request[ "toolBarAction" ];
			if( toolBarAction != null ){
				switch( toolBarAction.ToLower() ){
					case "update" : {
						this.AddUpdate();
						break;
					}
					case COMMAND_DELETE : {
						this.DeleteImage();
						break;
					}
				}
			}
			base.OnPreRender( e );
		}
	}
}
