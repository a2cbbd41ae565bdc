/*
 * Carries the input file name, output file name and conversion format id of one image conversion
 * as event data.
 */
using System;

namespace ImageStoreNET.CMS.Data
{
	/// <summary>
	/// Summary description for IVConversionEventArgs.
	/// </summary>
	public class IVConversionEventArgs : EventArgs
	{
        public string InputFilename { get; set; }

        public string OutputFilename { get; set; }

        public int ConversionFormatId { get; set; }
	}
}
