/*
 * Powers of two from 1 to 16384 name debug options, with Nothing at 0 and Invalid at 32768, the
 * next bit up. There is no Flags attribute, so combinations print as numbers.
 */
using System.Management;
using System.Security.Principal;
using System.Web;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Handlers {
    public enum InternalIVDebugOptions {
        Nothing = 0,
        ConversionFormats = 1,
        WSURL = 2,
        ImagePath = 4,
        ShoppingPath = 8,
        AdminGroups = 16,
        EditorGroups = 32,
        IVVersion = 64,
        ItemCounts = 128,
        DiskInfo = 256,
        WebSettings = 512,
        OSVersion = 1024,
        ProcessOwner = 2048,
        QTVersion = 4096,
        IGVersion = 8192,
        EPiVersion = 16384,
        Invalid = 32768
    }
}
