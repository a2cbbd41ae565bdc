/*
 * Wraps one album as the naming container its template binds to, exposing that album, its indent
 * and whether it has child albums.
 */
namespace ImageStoreNET.Developer.WebControls 
{
	using System.Web.UI;

	using ImageStoreNET.Developer.Core;

	public class IVAlbumTemplateContainer : System.Web.UI.Control , System.Web.UI.INamingContainer
	{
		private IVAlbumData _ivAlbum;

		public IVAlbumData CurrentAlbum
		{
			get
			{
				return _ivAlbum;
			}
		}

		public int Indent
		{
			get
			{
				return _ivAlbum.Indent;
			}
		}

		public IVAlbumTemplateContainer(IVAlbumData album)
		{
			_ivAlbum=album;

		}
		public bool HasChildren
		{
			get
			{
				// Looks up the child albums by Id on every read; nothing is cached.
				return IVDataFactory.GetChildAlbums(_ivAlbum.Id).Count>0;

			}
		}
	}
}
