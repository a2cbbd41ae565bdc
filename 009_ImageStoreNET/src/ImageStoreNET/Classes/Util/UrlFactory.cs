/*
 * Static helpers that turn an image id, data object, order or file name into an image handler URL.
 * Each creates a fresh UrlBuilder, sets only the fields that kind of URL needs, and returns its
 * ToString. ToString drops zero or negative ids and sizes and throws ArgumentException if no
 * parameter remains.
 */
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Util
{
	public class UrlFactory
	{
		/// <summary>
		/// Private so the class is used only through its static methods.
		/// </summary>
		private UrlFactory()
		{
		}

		/// <summary>
		/// GetUrl(0) throws, because UrlBuilder.ToString drops Id 0 and leaves nothing to encode.
		/// </summary>
		public static string GetUrl(int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			return url.ToString();
		}

		public static string GetConvertedUrl(int imageId, int conversionFormatId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.ConversionFormatId = conversionFormatId;
			return url.ToString();
		}

		public static string GetTempUrl(string tempName, int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.Filename = tempName;
			url.StorageType = ImageStorageTypes.Temporary;
			Identity identity;
			// Needs a current HTTP request. The signed-in user's identity id is added as a custom
			// user parameter, so the URL carries who the temporary file belongs to.
			DataFactory.Instance.GetUserIdentity(HttpContext.Current.User, out identity);
			url.AddCustomParameter("user", identity.ID);
			return url.ToString();
		}

		/// <summary>
		/// An OrderId above 0 makes UrlBuilder.ParseUrl restore StorageType as ShoppingOrder,
		/// matching what is set here. A true download flag adds the Download scope, which is
		/// written into the URL as its integer value.
		/// </summary>
		public static string GetOrderUrl(int orderId, int imageId, string imageName, bool download)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.OrderId = orderId;
			url.StorageType = ImageStorageTypes.ShoppingOrder;
			url.Filename = imageName;
			if (download)
				url.AddImageScope(ImageScopes.Download);
			return url.ToString();
		}

		public static string GetIconThumbnailUrl(int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.AddImageScope(ImageScopes.IconThumbnail);
			return url.ToString();
		}

        /// <summary>
        /// HistoryId is set only for a DataObjectHistory, so a plain data object yields a URL for
        /// its current image. ToString drops a HistoryID of 0 or less.
        /// </summary>
        public static string GetIconThumbnailUrl(DataObjectBase o)
        {
            UrlBuilder url = new UrlBuilder();
            url.Id = o.Id;
            if (o is DataObjectHistory)
                url.HistoryId = ((DataObjectHistory)o).HistoryID;
            url.AddImageScope(ImageScopes.IconThumbnail);
            return url.ToString();
        }

        /// <summary>
        /// General form of the overloads around it, with the caller choosing the scope flags.
        /// </summary>
        public static string GetUrl(DataObjectBase o, Handlers.ImageScopes scope)
        {
            UrlBuilder url = new UrlBuilder();
            url.Id = o.Id;
            if (o is DataObjectHistory)
                url.HistoryId = ((DataObjectHistory)o).HistoryID;
            url.AddImageScope(scope);
            return url.ToString();
        }

		public static string GetSmallThumbnailUrl(int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.AddImageScope(ImageScopes.SmallThumbnail);
			return url.ToString();
		}
		
		public static string GetBigThumbnailUrl(int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.AddImageScope(ImageScopes.BigThumbnail);
			return url.ToString();
		}

        public static string GetBigThumbnailUrl(Data.DataObjectBase o)
        {
            UrlBuilder url = new UrlBuilder();
            url.Id = o.Id;
            if (o is Data.DataObjectHistory)
                url.HistoryId = ((Data.DataObjectHistory)o).HistoryID;
            url.AddImageScope(Handlers.ImageScopes.BigThumbnail);
            return url.ToString();
        }

		public static string GetDownloadUrl(int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.AddImageScope(ImageScopes.Download);
			return url.ToString();
		}

		/// <summary>
		/// A conversionFormatId of 0 or less is dropped, giving the same URL as
		/// GetDownloadUrl(imageId).
		/// </summary>
		public static string GetDownloadUrl(int imageId, int conversionFormatId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Id = imageId;
			url.ConversionFormatId = conversionFormatId;
			url.AddImageScope(ImageScopes.Download);
			return url.ToString();
		}

		/// <summary>
		/// With an imageId of 0 or less, the URL holds only the file name and Edited storage type.
		/// It throws if editedName is also null, since no parameter would remain.
		/// </summary>
		public static string GetEditedUrl(string editedName, int imageId)
		{
			UrlBuilder url = new UrlBuilder();
			url.Filename = editedName;
			url.StorageType = ImageStorageTypes.Edited;
			
			if (imageId > 0)
				url.Id = imageId;
			
			return url.ToString();
		}
	}
}
