/*
 * Builds image URLs for the image store. Each static method creates a fresh UrlBuilder, sets the
 * image id plus one purpose-specific option (image scope, conversion format, storage type, file
 * name, history id or size), and returns the builder's string form. The string-based thumbnail
 * overloads instead parse an existing URL and return null when parsing fails. No state is shared
 * between calls.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Util
{
	public class UrlFactory
	{
        /// <summary>
        /// The private constructor leaves only the static methods usable.
        /// </summary>
        private UrlFactory()
		{
		}

        public static String GetUrl(int imageId)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            return builder.ToString();
        }

        public static String GetConvertedUrl(int imageId, int conversionFormatId)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.ConversionFormatId = conversionFormatId;
            return builder.ToString();
        }

        /// <summary>
        /// Requires a current user, because the user's Name is read with no null check before it is
        /// added as the "user" parameter.
        /// </summary>
        public static String GetTempUrl(string tempName, int imageId)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.Filename = tempName;
            builder.StorageType = ImageStorageTypes.Temporary;

            //Add user to identify someone and avoid showing wrong image if ImageVault's Temp-folder
            //is pointing to a directory where ImageStore is storing and user gets image from cache.
            CMS.Data.User user = DataFactory.Instance.ISecurity.CurrentUser();
            builder.AddCustomParameter("user", user.Name);
 
            return builder.ToString();
        }

        public static String GetOrderUrl(int orderId, int imageId, string imageName, bool download)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.OrderId = orderId;
            builder.StorageType = ImageStorageTypes.ShoppingOrder;
            builder.Filename = imageName;

            // Only a download request adds the Download scope. Otherwise the order URL carries no
            // scope.
            if (download)
            {
                builder.AddImageScope(ImageScopes.Download);
            }

            return builder.ToString();
        }
 
		public static string GetIconThumbnailUrl(int imageId)
		{
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.AddImageScope(ImageScopes.IconThumbnail);
            return builder.ToString();
		}

        /// <summary>
        /// A history entry also carries its HistoryId, so the URL refers to that stored version
        /// rather than the current image.
        /// </summary>
        public static string GetIconThumbnailUrl(DataObjectBase o)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = o.Id;

            DataObjectHistory d = o as DataObjectHistory;
            if (d != null)
            {
                builder.HistoryId = d.HistoryID;
            }

            builder.AddImageScope(ImageScopes.IconThumbnail);
            return builder.ToString();
        }

        public static string GetUrl(DataObjectBase o, ImageScopes scope)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = o.Id;

            DataObjectHistory d = o as DataObjectHistory;
            if (d != null)
            {
                builder.HistoryId = d.HistoryID;
            }

            builder.AddImageScope(scope);
            return builder.ToString();
        }

		public static string GetSmallThumbnailUrl(int imageId)
		{
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.AddImageScope(ImageScopes.SmallThumbnail);
            return builder.ToString();
		}

		public static string GetBigThumbnailUrl(int imageId)
		{
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.AddImageScope(ImageScopes.BigThumbnail);
            return builder.ToString();
		}

        public static string GetBigThumbnailUrl(DataObjectBase o)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = o.Id;

            DataObjectHistory d = o as DataObjectHistory;
            if (d != null)
            {
                builder.HistoryId = d.HistoryID;
            }

            builder.AddImageScope(ImageScopes.BigThumbnail);
            return builder.ToString();
        }

		public static string GetDownloadUrl(int imageId)
		{
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.AddImageScope(ImageScopes.Download);
            return builder.ToString();
		}

        public static string GetDownloadUrl(int imageId, int conversionFormatId)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;
            builder.ConversionFormatId = conversionFormatId;
            builder.AddImageScope(ImageScopes.Download);
            return builder.ToString();
        }

        /// <summary>
        /// The id is added only when positive, so an id of 0 or less gives a URL identified by the
        /// edited file name alone.
        /// </summary>
        public static string GetEditedUrl(string editedName, int imageId)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Filename = editedName;
            builder.StorageType = ImageStorageTypes.Edited;
            if (imageId > 0)
            {
                builder.Id = imageId;
            }
            return builder.ToString();
        }

        /// <summary>
        /// ParseUrl returning null, for example on a URL the builder does not recognise, makes this
        /// method return null instead of throwing.
        /// </summary>
        public static string GetSmallThumbnailUrl(string url)
        {
            UrlBuilder builder = UrlBuilder.ParseUrl(url);
            if (builder == null)
            {
                return null;
            }

            builder.AddImageScope(ImageScopes.SmallThumbnail);
            return builder.ToString();
        }

        public static string GetBigThumbnailUrl(string url)
        {
            UrlBuilder builder = UrlBuilder.ParseUrl(url);
            if (builder == null)
            {
                return null;
            }

            builder.AddImageScope(ImageScopes.BigThumbnail);
            return builder.ToString();
        }

        public static string GetWebSafeUrl(int id)
        {
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = id;
            builder.ConversionFormatType = ConversionFormatTypes.WebSafe;
            return builder.ToString();
        }

		/// <summary>
		/// With legacy URLs the fixed SmallThumbnail scope is used. Otherwise an explicit 80 by 60
		/// size is requested. Both paths ask for the web-safe conversion format.
		/// </summary>
		public static string GetUploadThumbnailUrl(int imageId)
		{
            UrlBuilder builder = UrlBuilder.Create();
            builder.Id = imageId;

            if (DataFactory.Instance.UseLegacyUrls)
            {
                builder.AddImageScope(ImageScopes.SmallThumbnail);
            }
            else
            {
                builder.Width = 80;
                builder.Height = 60;
            }

            builder.ConversionFormatType = ConversionFormatTypes.WebSafe;
            return builder.ToString();
		}
	}
}
