/*
 * Declares the image processing contract: version queries, reading format information and
 * IPTC/Exif data, writing IPTC data, and operations that apply an effect, a manipulation, a
 * conversion format, a mask or a color reduction. Each operation takes a source file name and a
 * temporary file name and returns a string; three of the five also take an ImageScopes value.
 */
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Xml;

namespace ImageStoreNET.Classes.Interfaces {
    public interface IImageConverter {
        VersionData GetImageGlueVersion();
        VersionData GetQuickTimeVersion();
        DataObjectFormatInformation LoadDataObjectFormatInformation(string fullFilename);
        XMLSerializableDictionary GetImageIPTCandExifData(string fullFilename);
        bool UpdateImageIPTCData(string fullFilename, XMLSerializableDictionary keyValueList);
        string GetImageGlueFormat(string fullFilename);
        string ApplyImageEffect(string effect, string settings, string fullFilename, string tempFilename);
        string ImageManipulation(string effect, string parameters, string fullFilename, string tempFilename, ImageScopes scope);
        string ConvertImage(ConversionFormat format, string fullFilename, string tempFilename, ImageScopes scope);
        string ApplyImageMask(string fullFilename, string tempFilename, ImageScopes scope);
        string ReduceImageColors(string fullFilename, string tempFilename, string palette, int numberOfColors);
    }
}
