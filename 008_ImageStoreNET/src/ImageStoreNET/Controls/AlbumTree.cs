/*
 * Flag set of display options for an album tree, with presets written as literal sums of the bits.
 */
using System;
using EPiServer;
using EPiServer.Security;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.DataAbstraction;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.CMS;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Controls {
    [Flags]
    public enum AlbumTreeFlags {
        DisplayCategories = 1,
        DisplayItemCount = 2,
        DisplayTranslatedName = 4,
        DisplayOriginalName = 8,
        DisplayBoldName = 16,
        DisplayRecursiveItemCount = 32,
        /// <summary>
        /// 55 = RecursiveItemCount 32 | BoldName 16 | TranslatedName 4 | ItemCount 2 | Categories
        /// 1; the archive preset, 54, drops Categories.
        /// </summary>
        DefaultAlbumDisplay = 55,
        DefaultArchiveAlbumDisplay = 54,
        DefaultUploadAlbumDisplay = 0x12,
        /// <summary>
        /// 0x16 = BoldName 16 | TranslatedName 4 | ItemCount 2; the upload preset, 0x12, lacks
        /// TranslatedName.
        /// </summary>
        DefaultShoppingAlbumDisplay = 0x16,
        /// <summary>
        /// 0x1c = BoldName 16 | OriginalName 8 | TranslatedName 4; the three presets at 20 drop
        /// OriginalName.
        /// </summary>
        DefaultAdminAlbumDisplay = 0x1c,
        DefaultAdminArchiveAlbumDisplay = 20,
        DefaultAdminUploadAlbumDisplay = 20,
        DefaultAdminShoppingAlbumDisplay = 20
    }
}
