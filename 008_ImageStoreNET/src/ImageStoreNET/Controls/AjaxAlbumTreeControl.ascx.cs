/*
 * Code-behind for an album tree that loads its nodes over Ajax. It mostly holds settings: which
 * special albums to show (all on by default), admin mode, the selected album and the rights needed
 * to pick an album. On load, a visible control on an IVMasterBase master page registers
 * TreeService.asmx as a script service. Unless auto-init is disabled, it also queues the client
 * call "<ClientID>InitalizeTree();" to run on page load.
 */
using System;
using ImageStoreNET.MasterPages;

namespace ImageStoreNET.Controls
{
	public class AjaxAlbumTreeControl : BaseControl
	{
		private string _clientOnAlbumSelect;
		private byte? _requiredRightsToSelectAlbum;
		private bool? _showSpecialAlbums;
		private bool _adminMode;
		private bool _disableAutoInitalizeTree;
		private int _selectedAlbumID;

		public string ClientOnAlbumSelect
		{
			get { return _clientOnAlbumSelect; }
			set { _clientOnAlbumSelect = value; }
		}

		/// <summary>
		/// Once read, the default of 16 is stored and returned from then on.
		/// </summary>
		public byte RequiredRightsToSelectAlbum
		{
			get
			{
				if (_requiredRightsToSelectAlbum == null)
					_requiredRightsToSelectAlbum = 16;
				// Default: Copy => To be used when you select a album to copy images into!

				return _requiredRightsToSelectAlbum.Value;
			}
			set { _requiredRightsToSelectAlbum = value; }
		}

		/// <summary>
		/// Computed once as the OR of the five Show* flags and then cached, so changing a flag
		/// after the first read does not change it.
		/// </summary>
		protected bool ShowSpecialAlbums
		{
			get
			{
				if (_showSpecialAlbums == null)
				{
					_showSpecialAlbums =
						ShowUploadedFilesAlbum | ShowArchivedFilesAlbum | ShowFavoritesAlbum | ShowOrdersAlbum | ShowMyFilesAlbum;
				}
				return _showSpecialAlbums.Value;
			}
		}

		public bool ShowUploadedFilesAlbum
		{
			get { return _showUploadedFilesAlbum; }
			set { _showUploadedFilesAlbum = value; }
		}

		public bool ShowArchivedFilesAlbum
		{
			get { return _showArchivedFilesAlbum; }
			set { _showArchivedFilesAlbum = value; }
		}

		public bool ShowFavoritesAlbum
		{
			get { return _showFavoritesAlbum; }
			set { _showFavoritesAlbum = value; }
		}

		public bool ShowOrdersAlbum
		{
			get { return _showOrdersAlbum; }
			set { _showOrdersAlbum = value; }
		}

		public bool ShowMyFilesAlbum
		{
			get { return _showMyFilesAlbum; }
			set { _showMyFilesAlbum = value; }
		}

		public bool AdminMode
		{
			get { return _adminMode; }
			set { _adminMode = value; }
		}

		public bool DisableAutoInitalizeTree
		{
			get { return _disableAutoInitalizeTree; }
			set { _disableAutoInitalizeTree = value; }
		}

		public int SelectedAlbumID
		{
			get { return _selectedAlbumID; }
			set { _selectedAlbumID = value; }
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (Visible)
			{
				IVMasterBase master = Page.Master as IVMasterBase;
				// On any other master page, no service or script call is registered.
				if (master != null)
				{
					master.AjaxScriptServices.Add("~/ImageStoreNET/WS/Ajax/TreeService.asmx");
					if (!DisableAutoInitalizeTree)
					{
						// Uses ClientID so that multiple trees can be initialized on the same page
						master.OnLoadClientScriptCalls.Add(ClientID + "InitalizeTree();");
					}
				}
			}
		}

		/// <summary>
		/// All special albums are shown unless a page turns them off.
		/// </summary>
		private bool _showUploadedFilesAlbum = true;
		private bool _showArchivedFilesAlbum = true;
		private bool _showFavoritesAlbum = true;
		private bool _showOrdersAlbum = true;
		private bool _showMyFilesAlbum = true;
	}
}
