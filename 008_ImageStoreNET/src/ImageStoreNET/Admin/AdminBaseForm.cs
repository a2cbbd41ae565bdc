/*
 * Base page for the admin pages. On load it sends users who are not admins to the not-authorized
 * page, and it works out the current admin mode and album from the request. The mode comes from
 * the AlbumAdminMode request value, is mapped to an enum, and is then mapped to the page shown as
 * MainSource. The album id is read from the request first and then from view state, and it is
 * cached along with the album it selects. Setting the id clears that cached album and saves the id
 * to view state so it survives postbacks.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Admin
{
	/// <summary>
	/// Summary description for AdminBaseForm.
	/// </summary>
	public class AdminBaseForm : BaseForm
	{
		private AlbumAdminModes _albumAdminMode = AlbumAdminModes.None;
		private int _albumId = -1;
		private Album _selectedAlbum;


		public AlbumAdminModes AlbumAdminMode
		{
			get
			{
				// None means "not yet read". GetAlbumAdminMode never returns None, so the request
				// value is parsed at most once per page instance.
				if ( _albumAdminMode == AlbumAdminModes.None )
				{
					_albumAdminMode = GetAlbumAdminMode( Request["AlbumAdminMode"] );
				}
				return _albumAdminMode;
			}
		}

		public string MainSource
		{
			get
			{
				return GetModeSource( AlbumAdminMode );
			}
		}

		protected int AlbumId
		{
			get
			{
				// -1 means "not yet read". A missing or unparsable value gives 0, which
				// SelectedAlbum treats as no album.
				if ( _albumId < 0 )
				{
					if ( Request[AdminBaseForm.PARAMETER_ALBUMID] != null )
					{
						// This goes through the setter, so the parsed id is also saved to view
						// state.
						AlbumId = Se.AlteTec.StringUtil.ToInt32( Request[AdminBaseForm.PARAMETER_ALBUMID], 0 );
					}
					else if ( this.ViewState[AdminBaseForm.PARAMETER_ALBUMID] != null )
					{
						_albumId = ( int )this.ViewState[AdminBaseForm.PARAMETER_ALBUMID];
					}
					else
					{
						_albumId = 0;
					}
				}
				return _albumId;
			}
			set
			{
				_albumId = value;
				_selectedAlbum = null;
				this.ViewState[AdminBaseForm.PARAMETER_ALBUMID] = _albumId;
			}
		}

		protected Album SelectedAlbum
		{
			get
			{
				if ( ( _selectedAlbum == null ) && ( AlbumId > 0 ) )
				{
					_selectedAlbum = DataFactory.Instance.RootAlbum.GetIndexedAlbum( AlbumId );
				}
				return _selectedAlbum;
			}
		}

		#region Constructors

		#endregion

		#region Web Form Designer generated code
		override protected void OnInit( EventArgs e )
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion	

		public static AlbumAdminModes GetAlbumAdminMode( string mode )
		{
			if ( mode == null )
			{
				// A missing mode falls back to albums. Matching ignores case, and unknown strings
				// also return Albums.
				mode = "albums";
			}

			switch ( mode.ToLower() )
			{
				case "rightsandsettings":
					return AlbumAdminModes.RightsAndSettings;
				case "categories":
					return AlbumAdminModes.Categories;
				case "conversionformatform":
					return AlbumAdminModes.ConversionFormatForm;
				case "metadata":
					return AlbumAdminModes.MetaData;
				case "databaseupdater":
					return AlbumAdminModes.DataBaseUpdater;
				default:
					return AlbumAdminModes.Albums;
			}
		}

		public static string GetModeSource( AlbumAdminModes mode )
		{
			switch ( mode )
			{
				case AlbumAdminModes.Albums:
					return "AlbumAdmin.aspx";
				case AlbumAdminModes.RightsAndSettings:
					// This builds the page name from the enum name, giving
					// "RightsAndSettings.aspx".
					return mode + ".aspx";
				default:
					// Categories, ConversionFormatForm, MetaData and DataBaseUpdater all land here
					// and show a blank page.
					return "../Edit/blank.htm";
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			// Don't access if user isn't an admin
			if ( !CurrentUserIsAdmin )
			{
				// This check runs before base.OnLoad is called.
				RedirectToNotAuthorizedPage( 1 );
			}

			base.OnLoad( e );
		}

	}
}
