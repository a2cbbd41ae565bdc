using System;
using System.Collections.Generic;

namespace ImageVaultOfficeData
{
    /// <summary>
    /// An image as the web service sends it: its files, the conversion formats of its album, its metadata and the names of its categories.
    /// </summary>
    public class ExternImageData
    {
        public int ImageID { get; set; }
        public string Filename { get; set; }
        public string OriginalFilename { get; set; }
        public ExternConversioFormatData[] ConversionFormats { get; set; }
        public List<ExternMetaData> Metadata { get; set; }
        /// <summary>
        /// Holds category names only, unlike the ExternCategory objects that UpdateImage takes.
        /// </summary>
        public List<string> Categories { get; set; }

        public ExternImageData()
        {
        }

        /// <summary>
        /// ConversionFormats, Metadata and Categories stay null here until assigned.
        /// </summary>
        public ExternImageData(int imageID, string filename, string originalFilename)
        {
            ImageID = imageID;
            Filename = filename;
            OriginalFilename = originalFilename;
        }
    }
}
