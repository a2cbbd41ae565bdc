/*
 * Holds a conversion format's id and name; ExternImageData lists them in its ConversionFormats
 * array.
 */
using System;

namespace ImageVaultOfficeData
{
    public class ExternConversioFormatData
    {
        public int ConversionFormatID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The empty constructor leaves the id 0 and Name null until they are set.
        /// </summary>
        public ExternConversioFormatData()
        {
        }

        public ExternConversioFormatData(int conversionFormatID, string name)
        {
            ConversionFormatID = conversionFormatID;
            Name = name;
        }
    }
}
