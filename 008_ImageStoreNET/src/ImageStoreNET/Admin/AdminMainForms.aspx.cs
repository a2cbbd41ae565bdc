/*
 * Lists the screens an album administration page can switch between. They are numbered from 0 in
 * declaration order, and None comes last.
 */
using ImageStoreNET.CMS;
using System.Security.Principal;
using Se.AlteTec.Web;
using Se.AlteTec.Xml.Serialization;
using System.Xml.Serialization;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Interfaces;
using impVault = ImageVaultOfficeData;
using Se.AlteTec.Data;
using ImageStoreNET.Classes.Handlers;
using System.Security.Cryptography;
using ImageStoreNET.WS;

namespace ImageStoreNET.Admin {
    public enum AlbumAdminModes {
        Albums = 0,
        RightsAndSettings,
        Categories,
        ConversionFormatForm,
        MetaData,
        DataBaseUpdater,
        /// <summary>
        /// None is 6, so inserting a mode above it changes its number.
        /// </summary>
        None
    }
}
