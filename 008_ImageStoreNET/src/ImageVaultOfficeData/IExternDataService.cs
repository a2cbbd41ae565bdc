/*
 * Declares the calls a client makes to the image store: it reads albums, images and categories,
 * updates or deletes an image, and fetches translated texts and image URLs. It also logs in and
 * reports whether the caller is authenticated.
 */
using System;
using System.Collections.Generic;
using System.Web.Configuration;

namespace ImageVaultOfficeData
{
    /// <summary>
    /// The operations of the web service that the Office 2007 add-in and the uploader talk to (ImageStoreNET.WS.ExternDataService).
    /// </summary>
    public interface IExternDataService
    {
        ExternImageData GetImage(int imageID);
        List<ExternAlbumData> GetAlbums();
        List<ExternImageData> GetImagesByAlbum(int albumID);
        List<ExternCategory> GetCategories();
        /// <summary>
        /// The image's album, metadata and categories are all passed in one call.
        /// </summary>
        bool UpdateImage(int imageID, int albumID, List<ExternMetaData> metaData, List<ExternCategory> categories);
        bool DeleteImage(int imageID);
        List<ExternDataTranslatedText> GetTranslatedStrings();
        string GetUrl(int dataObjectId, int width, int height, int conversionFormatId, bool isDownload);
        string Login(string username, string password);
        bool IsAuthenticated();
        /// <summary>
        /// AuthenticationMode is the System.Web.Configuration enum, hence that using directive.
        /// </summary>
        AuthenticationMode GetAuthenticationMode();
        string GetSessionID();
    }
}
