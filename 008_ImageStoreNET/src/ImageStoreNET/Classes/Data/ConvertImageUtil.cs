/*
 * Builds the option strings passed to the ImageGlue library when an image is drawn onto a new
 * canvas or saved, and answers IPTC support questions by extension and field name. A caller first
 * picks a strategy with GetSaveImageParamsDelegate or GetDrawImageParamsDelegate, based on the
 * graphic's format and the target extension, and then invokes the returned delegate. GIF and TIFF
 * strategies start from the base strings and add transparency options. Nothing is shared between
 * calls beyond DataFactory's default quality.
 */
using System;
using System.Drawing;
using System.IO;
using Se.AlteTec.Drawing;

using WebSupergoo.ImageGlue6;
using EPiServer.PlugIn;

namespace ImageStoreNET.Classes.Data
{
    class ConvertImageUtil
    {
        /// <summary>
        /// Returns the space-separated draw options for placing the graphic on the canvas.
        /// </summary>
        internal delegate string GetDrawImageParams(Graphic graphic, Canvas canvas);
        /// <summary>
        /// Returns the space-separated save options; orgFile is the source file on disk.
        /// </summary>
        internal delegate string GetSaveImageParams(FileInfo orgFile, ConversionFormat format, Graphic image);

        /// <summary>
        /// Method that returns a delegate for specific logic regarding which parameters that should be set when saving an image
        /// </summary>
        /// <param name="image"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        internal static GetSaveImageParams GetSaveImageParamsDelegate(Graphic image, string extension)
        {
            // GIF needs the graphic's format to be exactly "gif" (any case) and the extension to
            // end with "gif", while TIFF only needs "tif" somewhere in each, so ".tiff" matches. A
            // null extension always falls through to the base options.
            if (image.Format.ToLower().Equals("gif") && extension != null && extension.ToLower().EndsWith("gif")) //do not overwrite supplied extension if ImageFormat = .Gif
            {
                return new GetSaveImageParams(GetSaveParamsGif);
            }
            else if (image.Format.ToLower().Contains("tif") && extension != null && extension.ToLower().Contains("tif"))
            {
                return new GetSaveImageParams(GetSaveParamsTiff);
            }
            else
            {
                return new GetSaveImageParams(GetSaveParametersBase);
            }
        }

        internal static string GetSaveParamsGif(FileInfo orgFile, ConversionFormat format, Graphic image)
        {
            // The base options come first, e.g. "Quality=80 HRes=72 VRes=72", and the transparency
            // option is appended to them.
            string saveExtraProperties = GetSaveParametersBase(orgFile, format, image);

            //Test for GIF transparent
            using (Image loadedImage = Image.FromFile(orgFile.FullName))
            {
                Bitmap bitmap = loadedImage as Bitmap;
                if (bitmap != null && GifUtil.IsImageTransparent(bitmap))
                {
                    //Transparentcolor set with x,y-values to first pixel in first row that is transparent
                    Point transparentPoint = GifUtil.GetFirstTransparentPoint(bitmap);
                    // Adds the option only if a real pixel was found (neither coordinate is -1); a
                    // first transparent pixel at (5,0) gives " Transparent=5,0".
                    if (transparentPoint.X > -1 && transparentPoint.Y > -1)
                    {
                        saveExtraProperties = saveExtraProperties + " Transparent=" + transparentPoint.X + "," + transparentPoint.Y;
                    }
                }
            }

            return saveExtraProperties;
        }

        internal static string GetSaveParamsTiff(FileInfo orgFile, ConversionFormat format, Graphic image)
        {

            if (IsTiffTransparent(image))
            {
                // The alpha option goes in front of the base options, e.g. "alpha=true
                // Quality=80".
                return "alpha=true " + GetSaveParametersBase(orgFile, format, image);
            }
            else
            {
                return GetSaveParametersBase(orgFile, format, image);
            }
        }

        internal static string GetSaveParametersBase(FileInfo orgFile, ConversionFormat format, Graphic image)
        {
            // A CompressionQuality of zero or less falls back to the DataFactory default. With
            // quality 0 and DPI 300 the result is "Quality=<default> HRes=300 VRes=300".
            string saveExtraProperties = "Quality=" + (format.CompressionQuality > 0 ? format.CompressionQuality : DataFactory.Instance.DefaultImageCompressionQuality);
            // With DPI 0 no resolution options are added.
            if (format.DPI != 0)
            {
                saveExtraProperties = saveExtraProperties + " HRes=" + format.DPI + " VRes=" + format.DPI;
            }
            return saveExtraProperties;
        }

        /// <summary>
        /// Method that returns a delegate for specific logic regarding which parameters that should be set when drawing an image to a new canvas
        /// </summary>
        /// <param name="image"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        internal static GetDrawImageParams GetDrawImageParamsDelegate(Graphic image, string extension)
        {
            if (image.Format.ToLower().Contains("tif") && extension != null && extension.ToLower().Contains("tif"))
            {
                return new GetDrawImageParams(GetDrawImageParamsTiff);
            }
            else
            {
                return new GetDrawImageParams(GetDrawImageParamsBase);
            }
        }

        internal static string GetDrawImageParamsBase(Graphic graphic, Canvas canvas)
        {
            // Sizes the drawn graphic to the whole canvas, e.g. a 640x480 canvas gives
            // "size=640,480".
            return "size=" + canvas.Width + "," + canvas.Height;
        }

        internal static string GetDrawImageParamsTiff(Graphic graphic, Canvas canvas)
        {
            if (IsTiffTransparent(graphic))
            {
                // The transparent mode is only prepended when IsTiffTransparent finds an extra
                // channel.
                return "mode=transparent " + GetDrawImageParamsBase(graphic, canvas);
            }
            else
            {
                return GetDrawImageParamsBase(graphic, canvas);
            }
        }

        /// <summary>
        /// Treats any sample beyond the colour channels as alpha: RGB with 4 samples per pixel, or
        /// CMYK with 5, counts as transparent, while RGB with 3 does not.
        /// </summary>
        private static bool IsTiffTransparent(Graphic graphic)
        {
            // Any failure, such as a missing SamplesPerPixel entry or a value that can't be
            // converted, ends in the catch and reports no transparency.
            try
            {
                int samplesPerPixel = Convert.ToInt32(graphic.Exif["SamplesPerPixel"].Value); // SamplesPerPixel:3;ColorSpace:"RGB"
                string colorSpace = graphic[0].ColorSpace;
                if (!string.IsNullOrEmpty(colorSpace))
                {
                    if (("RGB".Equals(colorSpace) && samplesPerPixel > 3) || ("CMYK".Equals(colorSpace) && samplesPerPixel > 4))
                    {
                        return true;
                    }
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Checks if a specific file supports IPTC metadata
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        internal static bool IsIptcSupported(string extension)
        {
            // Any extension containing "TIF" in any case, such as ".tif" or ".TIFF", is reported
            // as unsupported. Null or empty counts as supported.
            if (!string.IsNullOrEmpty(extension) && extension.ToUpper().Contains("TIF"))
            {
                return false;
            }
            return true;
        }

        internal static bool IsSupportedIptcField(string fieldName)
        {
            // Matching ignores case because the name is upper-cased first. Names outside this
            // list, including spelling variants, return false.
            switch (fieldName.ToUpper())
            {
                case "RECORD VERSION": case "OBJECT TYPE REFERENCE": case "OBJECT ATTRIBUTE REFERENCE": case "OBJECT NAME":
                case "EDIT STATUS": case "EDITORIAL UPDATE": case "URGENCY": case "SUBJECT REFERENCE": case "CATEGORY":
                case "SUPPLEMENTAL CATEGORY": case "FIXTURE IDENTIFIER": case "KEYWORD": case "CONTENT LOCATION CODE":
                case "CONTENT LOCATION NAME": case "RELEASE DATE": case "RELEASE TIME": case "EXPIRATION DATE":
                case "EXPIRATION TIME": case "SPECIAL INSTRUCTIONS": case "ACTION ADVISED": case "REFERENCE SERVICE":
                case "REFERENCE DATE": case "REFERENCE NUMBER": case "DATE CREATED": case "TIME CREATED": case "DIGITAL CREATION DATE":
                case "DIGITAL CREATION TIME": case "ORIGINATING PROGRAM": case "PROGRAM VERSION": case "OBJECT CYCLE": case "BYLINE":
                case "BYLINE TITLE": case "CITY": case "SUB-LOCATION": case "PROVINCE-STATE": case "COUNTRY CODE": case "COUNTRY NAME":
                case "ORIGINAL TRANSMISSION REFERENCE": case "HEADLINE": case "CREDIT": case "SOURCE": case "COPYRIGHT NOTICE":
                case "CONTACT": case "CAPTION": case "LOCAL CAPTION": case "CAPTION WRITER": case "IMAGE TYPE":
                case "IMAGE ORIENTATION": case "LANGUAGE IDENTIFIER": case "AUDIO TYPE": case "AUDIO SAMPLING RATE":
                case "AUDIO SAMPLING RESOLUTION": case "AUDIO DURATION": case "AUDIO OUTCUE": case "OBJECTDATA PREVIEW FILE FORMAT":
                case "OBJECTDATA PREVIEW FILE FORMAT VERSION": case "OBJECTDATA PREVIEW DATA":
                    return true;
                default:
                    return false;
            }
        }
    }
}
