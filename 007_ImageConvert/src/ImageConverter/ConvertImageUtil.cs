/*
 * Builds the option strings that go to ImageGlue save and draw calls, choosing them from the
 * graphic's detected format and the file extension being written, and also answers whether IPTC
 * metadata applies. GetSaveParameters and GetDrawParameters both send TIFF cases through
 * IsTiffTransparent, which reads the EXIF SamplesPerPixel value and the first frame's colorspace.
 * For GIF, the save path reopens the source file with System.Drawing and asks GifUtil for a
 * transparent pixel. The IPTC checks stand apart, so the class holds no state and needs no call
 * order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Se.AlteTec.Drawing;

namespace ImageConverter
{
    class ConvertImageUtil
    {
        /// <summary>
        /// Returns setting for save that depend on format etc
        /// </summary>
        /// <param name="image">The image to save</param>
        /// <param name="extension">Extension of the file to save</param>
        /// <returns>Parameters that can be used in the save function</returns>
        internal static String GetSaveParameters(WebSupergoo.ImageGlue6.Graphic image, String extension, String fullname, Rectangle cropRect)
        {
            // The GIF branch needs an exact "gif" format, while the TIFF and PNG branches only
            // need the format to contain "tif" or "png". A null extension skips every branch and
            // returns an empty string.
            if (image.Format.ToLower().Equals("gif") && extension!=null && extension.ToLower().EndsWith("gif"))
            {
                string saveOptions = "";
                // The file is loaded again from disk because GifUtil works on a Bitmap. If the
                // loaded image is not a Bitmap, the cast yields null and the options stay empty.
                // Exceptions from loading are not caught here.
                Bitmap picture = Image.FromFile(fullname) as Bitmap;
                if (picture != null)
                {
                    if (GifUtil.IsImageTransparent(picture))
                    {
                        Point transparentPoint;
                        // A non-empty cropRect is passed on so that the transparent-point search
                        // takes the crop into account.
                        if (cropRect != Rectangle.Empty) {
                            transparentPoint = GifUtil.GetFirstTransparentPoint(picture,cropRect);
                        } else {
                            transparentPoint = GifUtil.GetFirstTransparentPoint(picture);
                        }
                        // An X of -1 means no point was found. A point at (4,7) yields "
                        // Transparent=4,7 Palette=Exact Depth=256", with a leading space.
                        if (transparentPoint.X > -1)
                        {
                            saveOptions = saveOptions + " Transparent=" + transparentPoint.X + "," + transparentPoint.Y + " Palette=Exact Depth=256";
                        }
                    }
                    // Disposing releases the file that Image.FromFile keeps open.
                    picture.Dispose();
                }
                return saveOptions;
            }
            else if (image.Format.ToLower().Contains("tif") && extension!=null && extension.ToLower().Contains("tif"))
            {
                // An opaque TIFF falls through to the empty result at the end.
                if(IsTiffTransparent(image))
                    return "alpha=true";
            }
            else if(image.Format.ToLower().Contains("png") && extension!=null && extension.ToLower().Contains("png"))
            {
                // PNG output always asks for alpha, with no transparency check.
                return "alpha=true";
            }

            return "";
        }

        /// <summary>
        /// Returns setting for draw that depend on format etc
        /// </summary>
        /// <param name="image">The image to save</param>
        /// <param name="extension">Extension of the file to save</param>
        /// <returns>Parameters that can be used in the save function</returns>
        internal static String GetDrawParameters(WebSupergoo.ImageGlue6.Graphic image, String extension)
        {
            // This follows the same format and extension tests as GetSaveParameters. The returned
            // strings end with a space so they can be joined to other options.
            if (image.Format.ToLower().Contains("tif") && extension != null && extension.ToLower().Contains("tif"))
            {
                if (IsTiffTransparent(image))
                    return "mode=transparent ";
            }
            else if (image.Format.ToLower().Contains("png") && extension != null && extension.ToLower().Contains("png"))
            {
                return "ipl=false ";
            }
            return "";
        }

        /// <summary>
        /// Determine if image has transparency.
        /// </summary>
        /// <param name="graphic"></param>
        /// <returns>True if image is transparent</returns>
        internal static bool IsTiffTransparent(WebSupergoo.ImageGlue6.Graphic graphic) {            
            try {
                // A missing tag, a non-numeric value or a missing frame throws here. The catch
                // below turns any of these into false.
                int samplesPerPixel = Convert.ToInt32(graphic.Exif["SamplesPerPixel"].Value);
                string colorSpace = graphic[0].ColorSpace;

                //-Check for transparency in the image depending on pixel format and colorspace:
                if (!String.IsNullOrEmpty(colorSpace)) {
                    // More samples than colour channels is taken as an extra alpha channel. RGB
                    // with 4 samples gives true, and CMYK with 4 gives false but with 5 gives
                    // true. Any other colorspace, such as grey, never counts as transparent.
                    if ((colorSpace.Equals("RGB") && samplesPerPixel > 3) || (colorSpace.Equals("CMYK") && samplesPerPixel > 4)) {
                        return true;
                    }                
                }
            } catch (Exception) {}
            return false;
        }

        /// <summary>
        /// Determine if IPTC/Iim can be used for current extension.
        /// </summary>
        /// <param name="extension"></param>
        /// <returns>True if IPTC/Iim is supported</returns>
        internal static bool IsIptcSupported(string extension) {
            // Because this uses Contains on the upper-cased extension, "jpg", ".JPG" and
            // "image.jpeg" all match. Null or empty gives false.
            if (!String.IsNullOrEmpty(extension)) {
                if (extension.ToUpper().Contains("JPG") || extension.ToUpper().Contains("JPEG"))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool IsSupportedIptcField(String fieldName) {            
            // Matching ignores case, but spaces and hyphens must match exactly. A null fieldName
            // throws at ToUpper.
            switch (fieldName.ToUpper()) {
                case "RECORD VERSION":
                case "OBJECT TYPE REFERENCE":
                case "OBJECT ATTRIBUTE REFERENCE":
                case "OBJECT NAME":
                case "EDIT STATUS":
                case "EDITORIAL UPDATE":
                case "URGENCY":
                case "SUBJECT REFERENCE":
                case "CATEGORY":
                case "SUPPLEMENTAL CATEGORY":
                case "FIXTURE IDENTIFIER":
                case "KEYWORD":
                case "CONTENT LOCATION CODE":
                case "CONTENT LOCATION NAME":
                case "RELEASE DATE":
                case "RELEASE TIME":
                case "EXPIRATION DATE":
                case "EXPIRATION TIME":
                case "SPECIAL INSTRUCTIONS":
                case "ACTION ADVISED":
                case "REFERENCE SERVICE":
                case "REFERENCE DATE":
                case "REFERENCE NUMBER":
                case "DATE CREATED":
                case "TIME CREATED":
                case "DIGITAL CREATION DATE":
                case "DIGITAL CREATION TIME":
                case "ORIGINATING PROGRAM":
                case "PROGRAM VERSION":
                case "OBJECT CYCLE":
                case "BYLINE":
                case "BYLINE TITLE":
                case "CITY":
                case "SUB-LOCATION":
                case "PROVINCE-STATE":
                case "COUNTRY CODE":
                case "COUNTRY NAME":
                case "ORIGINAL TRANSMISSION REFERENCE":
                case "HEADLINE":
                case "CREDIT":
                case "SOURCE":
                case "COPYRIGHT NOTICE":
                case "CONTACT":
                case "CAPTION":
                case "LOCAL CAPTION":
                case "CAPTION WRITER":
                case "IMAGE TYPE":
                case "IMAGE ORIENTATION":
                case "LANGUAGE IDENTIFIER":
                case "AUDIO TYPE":
                case "AUDIO SAMPLING RATE":
                case "AUDIO SAMPLING RESOLUTION":
                case "AUDIO DURATION":
                case "AUDIO OUTCUE":
                case "OBJECTDATA PREVIEW FILE FORMAT":
                case "OBJECTDATA PREVIEW FILE FORMAT VERSION":
                case "OBJECTDATA PREVIEW DATA":
                    return true;
                default:
                    return false;
            }
        }
    }

}
