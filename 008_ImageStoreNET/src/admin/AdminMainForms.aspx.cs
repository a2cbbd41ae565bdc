using ImageStoreNET.CMS;
using System.Security.Principal;
using ImageStoreNET.Localization;
using Se.AlteTec.Web;
using Se.AlteTec.Xml.Serialization;
using System.Xml.Serialization;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Utility;
using ImageStoreNET.Classes.Interfaces;
using impVault = ImageVaultOfficeData;
using iv = ImageStoreData;
using Se.AlteTec.Data;
using ImageStoreNET.Classes.Handlers;
using System.Security.Cryptography;
using ImageStoreNET.WS;
using ImageStoreNET.WS.API.Classes.Core;
using ImageStoreNET.WS.API.Classes.Core.DataObject;
using ImageStoreNET.WS.API.Classes.Utility;
using ImageStoreNET.WS.API.Classes.Core.Album;

namespace ImageStoreNET.Admin {
    public enum AlbumAdminModes {
        Albums = 0,
        RightsAndSettings,
        Categories,
        ConversionFormatForm,
        MetaData,
        None
    }
}
