/*
 * Contract for mirroring image properties. It maps a RawProperty to its virtual file name, the
 * file to export, its data object, its import and export state, and its storage and conversion
 * settings. Each setter for file name, new id or import format returns a RawProperty. Initialize
 * takes the sender and TransformPropertyEventArgs of a transform event.
 */
using System.IO;
using EPiServer.Core;
using EPiServer.Core.Transfer;
using ImageStoreNET.Classes.Data;

namespace ImageVault.EPiServer5.Mirroring
{
    public interface IMirroringProperty
    {
        string GetVirtualFilename(RawProperty rawProperty);
        FileInfo GetExportingFile(RawProperty rawProperty);
        DataObject GetDataObject(RawProperty rawProperty);
        RawProperty SetImageFileName(RawProperty rawProperty, string filename);
        RawProperty SetNewId(RawProperty rawProperty, string newId);
        bool IsImported(RawProperty rawProperty);
        bool IsExported(RawProperty rawProperty);
        ImageStorageTypes GetImportImageStorageTypes(RawProperty rawProperty);
        ConversionFormat GetExportConversionFormat(RawProperty rawProperty);
        RawProperty SetImportConversionFormat(RawProperty rawProperty, int formatId);
        RawProperty Initialize(object sender, TransformPropertyEventArgs e);
    }

}
