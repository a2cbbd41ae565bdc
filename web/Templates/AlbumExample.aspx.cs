using System;
using EPiServer;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.WebControls;
using Se.AlteTec;

namespace ImageVault.Templates
{
	/// <summary>
	/// An example page template: the album tree, the files of the album in ?album= (with their image, metadata,
	/// categories and conversion formats) and a search in it for ?q=.
	/// </summary>
	public class AlbumExample : TemplatePage
	{
		protected IVAlbumTree AlbumTree;
		protected IVFileSearch FileSearch;
		protected IVFileList FileList;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			int albumId = StringUtil.ToInt(Request.QueryString["album"], 0);

			AlbumTree.AlbumId = IVDataFactory.RootAlbumId;
			AlbumTree.ExpandAll = true;
			AlbumTree.OpenAlbum = albumId;
			FileList.AlbumId = albumId;
			FileSearch.AlbumId = albumId;
			FileSearch.SearchQuery = Request.QueryString["q"];
			DataBind();
		}
	}
}
