using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Web.Hosting;
using ImageConverterService.ImageEffects;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Interfaces;
using Leadtools;
using Leadtools.Codecs;
using Leadtools.ImageProcessing.Color;
using Leadtools.ImageProcessing.Effects;
using Se.AlteTec.Xml;
using WebSupergoo.ImageGlue6;

namespace ImageConverterService
{
    /// <summary>
    /// The image converter behind the ImageConverterService web service.
    /// Reads, converts and manipulates images with ImageGlue 6 and runs raster effects (ImageVault's own and the
    /// IRasterImageEffect plug-ins) with LEADTOOLS. The source and the result are files given by full path; the
    /// methods that write a file return the full path written, which only differs from the one asked for in its
    /// extension when an effect leaves the image in another file format.
    /// </summary>
    public class ImageConverter : IImageConverter
    {

        #region IImageConverter Members

        /// <summary>
        /// The version of ImageGlue.
        /// </summary>
        public VersionData GetImageGlueVersion()
        {
            VersionData version = new VersionData();
            try
            {
                version.Version = XSettings.Version;
            }
            catch (Exception e)
            {
                // The error is returned in the result rather than thrown, so callers always get a
                // VersionData.
                version.ErrorMessage = e.Message;
            }
            return version;
        }

        /// <summary>
        /// The version of QuickTime that ImageGlue uses for movies; an error message when there is none.
        /// </summary>
        public VersionData GetQuickTimeVersion()
        {
            VersionData version = new VersionData();
            try
            {
                version.Version = XSettings.QuickTime;
                // Without QuickTime the version is returned as read, with an error message beside
                // it.
                if (String.IsNullOrEmpty(version.Version))
                {
                    version.ErrorMessage = "QuickTime is not installed.";
                }
            }
            catch (Exception e)
            {
                version.ErrorMessage = e.Message;
            }
            return version;
        }

        /// <summary>
        /// Reads the format information of a file: format (null if it is no graphic), size, depth, resolution, color
        /// space and profile of its first image, file size and extension. Returns null if the file does not exist.
        /// </summary>
        public DataObjectFormatInformation LoadDataObjectFormatInformation(string fullFilename)
        {
            FileInfo file = new FileInfo(fullFilename);
            if (!file.Exists)
            {
                return null;
            }

            Graphic graphic = new Graphic();
            graphic.SetFile(file.FullName);
            // An empty format name means the file is no graphic ImageGlue knows.
            string format = graphic.Format.Length > 0 ? graphic.Format : null;

            DataObjectFormatInformation info;
            if (graphic.Count > 0)
            {
                GraphicImage image = graphic[0];
                info = new DataObjectFormatInformation(0, format, image.Width, image.Height, file.Length, image.Depth, image.Resolution, image.ColorSpace, file.Extension, graphic.Drawable, image.ColorProfile);
            }
            else
            {
                // With no image in the file, only the file size, extension and name are filled.
                info = new DataObjectFormatInformation(0, format, 0, 0, file.Length, null, 0, null, file.Extension, false, false);
            }
            info.Filename = file.Name;
            return info;
        }

        /// <summary>
        /// Returns the IPTC fields (repeated fields get their values joined by ";") and the Exif fields of an image.
        /// </summary>
        public XMLSerializableDictionary GetImageIPTCandExifData(string fullFilename)
        {
            XMLSerializableDictionary dictionary = new XMLSerializableDictionary();
            Graphic graphic = new Graphic();
            graphic.SetFile(fullFilename);

            foreach (IPTCItem item in graphic.IPTC)
            {
                string iptcKey = item.Name.Trim();
                string iptcValue = item.Text.Trim();

                //Repeated keys get their values appended
                if (dictionary[iptcKey] == null)
                {
                    dictionary.Add(iptcKey, iptcValue);
                }
                else
                {
                    dictionary[iptcKey] += ";" + iptcValue;
                }
            }

            foreach (ExifField field in graphic.Exif)
            {
                string exifValue = GetExifText(field.Value);
                // An Exif field never replaces an IPTC field of the same name, and Exif values
                // without text are skipped.
                if (exifValue != null && dictionary[field.Name] == null)
                {
                    dictionary.Add(field.Name, exifValue);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Writes IPTC fields into an image (JPEG only). Each given field replaces the image's own; values joined by
        /// ";" become repeated fields, and an empty value removes the field.
        /// </summary>
        /// <returns>False if the image's format cannot hold IPTC information.</returns>
        public bool UpdateImageIPTCData(string fullFilename, XMLSerializableDictionary keyValueList)
        {
            // Support is decided by the file extension alone.
            if (keyValueList == null || !global::ImageConverter.ConvertImageUtil.IsIptcSupported(Path.GetExtension(fullFilename)))
            {
                return false;
            }

            Graphic graphic = new Graphic();
            graphic.SetFile(fullFilename);
            foreach (XMLSerializableDictionaryItem item in keyValueList)
            {
                if (item.Key == null || !global::ImageConverter.ConvertImageUtil.IsSupportedIptcField(item.Key))
                {
                    continue;
                }
                // The old field is deleted first, so the given values replace the image's values
                // instead of adding to them. An empty value leaves only the deletion.
                graphic.IPTC.Delete(item.Key);
                if (!String.IsNullOrEmpty(item.Value))
                {
                    // This mirrors the ";" joining in GetImageIPTCandExifData. "a;;b" gives three
                    // fields, the middle one empty.
                    foreach (string value in item.Value.Split(';'))
                    {
                        graphic.IPTC.Add(item.Key).Text = value;
                    }
                }
            }
            // The IPTC block is written back into the same file.
            graphic.IPTC.Embed(fullFilename);
            return true;
        }

        /// <summary>
        /// Get the format info of a image
        /// </summary>
        /// <returns>The ImageGlue format name, or null if the file is missing or no graphic.</returns>
        public string GetImageGlueFormat(string fullFilename)
        {
            string formatInfo = null;

            if (File.Exists(fullFilename))
            {
                Graphic image = new Graphic();
                image.SetFile(fullFilename);
                formatInfo = image.Format;

                // A format name of only white space is returned as null as well.
                if (formatInfo != null && formatInfo.Trim().Length == 0)
                    formatInfo = null;
            }

            return formatInfo;
        }

        /// <summary>
        /// Applies an effect to an image with LEADTOOLS. The effect is one of ImageVault's own (UNSHARP MASK with
        /// Amount, Radius and Threshold; GAUSSIAN BLUR with Radius; CONTRAST and BRIGHTNESS with Amount in percent;
        /// AUTOLEVELS), its settings as "Name=value" pairs separated by "," or "|"; or an effect plug-in named
        /// "type, assembly" that implements IRasterImageEffect, its settings the plug-in's xml.
        /// </summary>
        /// <returns>The file written: tempFilename, with the extension of the format the effect left the image in.</returns>
        public string ApplyImageEffect(string effect, string settings, string fullFilename, string tempFilename)
        {
            using (RasterCodecs codecs = new RasterCodecs())
            using (RasterImage image = codecs.Load(fullFilename))
            {
                ApplyRasterEffect(effect, settings, image, codecs);

                // LEADTOOLS reports the format the image was loaded from. When it does not know
                // it, the extension of tempFilename decides.
                RasterImageFormat format = image.OriginalFormat != RasterImageFormat.Unknown ? image.OriginalFormat : GetRasterFormat(tempFilename);
                // The extension is changed only when it names another format than the one saved.
                // An effect that leaves a png in a .jpg request is written as .png, and the caller
                // must use the returned path.
                string target = GetRasterFormat(tempFilename) == format ? tempFilename : Path.ChangeExtension(tempFilename, GetExtension(format));
                codecs.Save(image, target, format, 0);
                return target;
            }
        }

        /// <summary>
        /// Manipulates an image: FLIP, MIRROR, CROP (X1, Y1, X2, Y2), ROTATE (Angle, clockwise degrees) or
        /// SCALEANDCROP (the part X1, Y1, X2, Y2 scaled to W, H), with the parameters as "Name=value,...", Quality
        /// (default 100) for the save. The image mask of the scope is applied.
        /// </summary>
        /// <returns>The file written, tempFilename.</returns>
        public string ImageManipulation(string effect, string parameters, string fullFilename, string tempFilename, ImageScopes scope)
        {
            Hashtable paramTable = ParseParameters(parameters);
            Graphic sourceImage = new Graphic();
            sourceImage.SetFile(fullFilename);
            string extension = Path.GetExtension(tempFilename);
            string drawParams = global::ImageConverter.ConvertImageUtil.GetDrawParameters(sourceImage, extension);
            // Stays Empty for everything but cropping, and tells the save parameters that the
            // whole image was drawn.
            Rectangle cropRectangle = Rectangle.Empty;

            using (Canvas canvas = new Canvas())
            {
                switch (effect.ToUpper())
                {
                    case "FLIP":
                        canvas.DrawFile(fullFilename, drawParams + "scale=1,-1 pin=0,0");
                        break;
                    case "MIRROR":
                        canvas.DrawFile(fullFilename, drawParams + "scale=-1,1 pin=0,0");
                        break;
                    case "CROP":
                        cropRectangle = GetRectangle(paramTable);
                        canvas.Width = cropRectangle.Width;
                        canvas.Height = cropRectangle.Height;
                        // The negative position moves the top left of the crop rectangle to the
                        // canvas origin.
                        canvas.DrawFile(fullFilename, drawParams + "pos=" + (-cropRectangle.X) + "," + (-cropRectangle.Y) + " SrcRect=" + GetRectangleText(cropRectangle));
                        break;
                    case "SCALEANDCROP":
                        cropRectangle = GetRectangle(paramTable);
                        // W and H default to the part's own size, which makes this a plain crop.
                        Size size = new Size(GetInt(paramTable, "W", cropRectangle.Width), GetInt(paramTable, "H", cropRectangle.Height));
                        canvas.Width = size.Width;
                        canvas.Height = size.Height;
                        canvas.DrawFile(fullFilename, drawParams + GetPartParameters(cropRectangle, sourceImage[0].Width, sourceImage[0].Height, size));
                        break;
                    case "ROTATE":
                        int angle = GetInt(paramTable, "Angle", 0);
                        // The Angle parameter counts clockwise, so its sign is flipped for
                        // ImageGlue's rotate.
                        canvas.DrawFile(fullFilename, drawParams + "rotate=" + (angle * (-1)));
                        break;
                    default:
                        // An unknown name throws before anything is saved.
                        throw new ArgumentException("Unknown image manipulation " + effect + ".", "effect");
                }

                //Apply image mask, if it's applicable
                ImageMaskSettings imageMask = GetImageMask(scope);
                if (imageMask != null)
                {
                    DrawImageMask(canvas, imageMask);
                }

                //Save with the transparency of gif, tiff and png images
                string saveParams = "Quality=" + GetInt(paramTable, "Quality", 100) + " " + global::ImageConverter.ConvertImageUtil.GetSaveParameters(sourceImage, extension, fullFilename, cropRectangle);
                canvas.SaveAs(tempFilename, saveParams);
            }
            return tempFilename;
        }

        /// <summary>
        /// Converts an image into a conversion format: its file type, its size (never larger than the image; the
        /// image's aspect ratio kept if the format says so, or cut to the format's aspect ratio), DPI and compression
        /// quality, unsharp mask and effects; then the image mask of the scope is applied.
        /// </summary>
        /// <returns>The file written, tempFilename (its extension, which the caller chooses, gives the file type).</returns>
        public string ConvertImage(ConversionFormat format, string fullFilename, string tempFilename, ImageScopes scope)
        {
            FileInfo orgFile = new FileInfo(fullFilename);
            string extension = ConversionFormatTypeFactory.GetFormatExtension(format.ConversionFormatType, orgFile);

            //No extension were found to use in the converted file.
            if (extension == null) throw new NotSupportedException("Can not convert to format " + format.ConversionFormatType.ToString() + ". Operation aborted.");

            Graphic graphic = new Graphic();
            graphic.SetFile(orgFile.FullName);
            // Files that ImageGlue cannot draw are refused before any canvas is made.
            if (graphic.Count == 0 || !graphic.Drawable) throw new NotSupportedException("The file " + orgFile.Name + " is no image that can be converted.");
            int orgWidth = graphic[0].Width;
            int orgHeight = graphic[0].Height;

            //Calculate the part of the image to use and the size of the converted image.
            Rectangle sourceRect = GetSourceRectangle(orgWidth, orgHeight, format);
            Size size = GetImageSize(sourceRect.Width, sourceRect.Height, format);

            // A plain try/finally instead of using, because the variable is reassigned when
            // effects run.
            Canvas canvas = new Canvas();
            try
            {
                //Copy the original image to another image in the converted size.
                canvas.Width = size.Width;
                canvas.Height = size.Height;
                string drawParams = ConvertImageUtil.GetDrawImageParamsDelegate(graphic, extension)(graphic, canvas);
                // Part parameters are added only when the format cuts the image to its aspect
                // ratio.
                if (sourceRect.Width != orgWidth || sourceRect.Height != orgHeight)
                {
                    drawParams += " " + GetPartParameters(sourceRect, orgWidth, orgHeight, size);
                }
                canvas.DrawFile(orgFile.FullName, drawParams);

                if (format.UnsharpMask || (format.ImageEffects != null && format.ImageEffects.Count > 0))
                {
                    // ApplyRasterEffects disposes the canvas it is given and returns a new one.
                    // The assignment keeps the finally block disposing the canvas that is still
                    // alive.
                    canvas = ApplyRasterEffects(canvas, format, tempFilename);
                }

                //Apply image mask, if it's applicable
                ImageMaskSettings imageMask = GetImageMask(scope);
                if (imageMask != null)
                {
                    DrawImageMask(canvas, imageMask);
                }

                //Save the converted image; a png keeps its transparency (the alpha mask effect leaves the image a png)
                string saveParams = ConvertImageUtil.GetSaveImageParamsDelegate(graphic, extension)(orgFile, format, graphic);
                // A png target is saved with its alpha channel so transparency from the source,
                // the effects or the mask survives.
                canvas.SaveAs(tempFilename, String.Equals(Path.GetExtension(tempFilename), ".png", StringComparison.OrdinalIgnoreCase) ? "alpha=true " + saveParams : saveParams);
            }
            finally
            {
                canvas.Dispose();
            }
            return tempFilename;
        }

        /// <summary>
        /// Copies an image with the image mask of the scope applied (a plain copy when the scope has none).
        /// </summary>
        /// <returns>The file written, tempFilename.</returns>
        public string ApplyImageMask(string fullFilename, string tempFilename, ImageScopes scope)
        {
            ImageMaskSettings imageMask = GetImageMask(scope);
            if (imageMask == null)
            {
                // Without a mask the file is copied unchanged, overwriting any earlier temp file.
                File.Copy(fullFilename, tempFilename, true);
                return tempFilename;
            }

            Graphic sourceImage = new Graphic();
            sourceImage.SetFile(fullFilename);
            string extension = Path.GetExtension(tempFilename);
            using (Canvas canvas = new Canvas())
            {
                canvas.DrawFile(fullFilename, global::ImageConverter.ConvertImageUtil.GetDrawParameters(sourceImage, extension));
                DrawImageMask(canvas, imageMask);
                canvas.SaveAs(tempFilename, "Quality=100 " + global::ImageConverter.ConvertImageUtil.GetSaveParameters(sourceImage, extension, fullFilename, Rectangle.Empty));
            }
            return tempFilename;
        }

        /// <summary>
        /// Reduces the colors of an image.
        /// </summary>
        /// <param name="palette">WINDOWS_GRAY (16 Windows gray scale colors), WINDOWS_PAL (16 Windows palette colors), SHADES (shades of colors, as many as numberOfColors), COLORS_216 (the Web safe palette) or ADAPTIVE (the closest representative colors in the image).</param>
        /// <param name="numberOfColors">How many colors to keep from the original image.</param>
        /// <returns>The file written, tempFilename.</returns>
        public string ReduceImageColors(string fullFilename, string tempFilename, string palette, int numberOfColors)
        {
            Graphic sourceImage = new Graphic();
            sourceImage.SetFile(fullFilename);
            string extension = Path.GetExtension(tempFilename);
            using (Canvas canvas = new Canvas())
            {
                canvas.DrawFile(fullFilename, global::ImageConverter.ConvertImageUtil.GetDrawParameters(sourceImage, extension));
                canvas.ReduceColors(palette, numberOfColors, true);
                canvas.SaveAs(tempFilename, global::ImageConverter.ConvertImageUtil.GetSaveParameters(sourceImage, extension, fullFilename, Rectangle.Empty));
            }
            return tempFilename;
        }

        #endregion

        #region Sizes

        /// <summary>
        /// The part of the image to convert: all of it, or the largest centred part with the format's aspect ratio.
        /// </summary>
        private static Rectangle GetSourceRectangle(int orgWidth, int orgHeight, ConversionFormat format)
        {
            if (format.AspectRatio <= 0)
            {
                return new Rectangle(0, 0, orgWidth, orgHeight);
            }
            // A 10000 wide rectangle carries the format's aspect ratio as whole numbers with
            // enough precision. With AspectRatio 1.5 it is 10000 x 6667, and fitting it inside the
            // image gives the part's size.
            Rect part = new Rect(10000, (int)Math.Round(10000 / format.AspectRatio), true);
            part.FitInside(new Rect(orgWidth, orgHeight, false));
            // The part is centred with integer division, so an odd leftover pixel goes to the
            // right or bottom edge.
            return new Rectangle((orgWidth - part.Width) / 2, (orgHeight - part.Height) / 2, part.Width, part.Height);
        }

        /// <summary>
        /// The size of the converted image: the format's width and height, but never larger than the image; with
        /// the aspect ratio of the image (or of its part) kept if the format keeps it or has an aspect ratio of its own.
        /// </summary>
        private static Size GetImageSize(int orgWidth, int orgHeight, ConversionFormat format)
        {
            // Math.Min means an image is never scaled up; a width or height of 0 or less in the
            // format means the image's own.
            int width = (format.Width > 0) ? Math.Min(orgWidth, format.Width) : orgWidth;
            int height = (format.Height > 0) ? Math.Min(orgHeight, format.Height) : orgHeight;
            // When the format has an aspect ratio of its own, the source rectangle already has
            // that ratio, so keeping the ratio here keeps the format's ratio.
            if (format.KeepAspectRatio || format.AspectRatio > 0)
            {
                Rect size = new Rect(orgWidth, orgHeight, true);
                size.FitInside(new Rect(width, height, false));
                width = size.Width;
                height = size.Height;
            }
            // A canvas needs at least one pixel in each direction, even when fitting rounds a thin
            // side down to 0.
            return new Size(Math.Max(1, width), Math.Max(1, height));
        }

        /// <summary>
        /// ImageGlue draw parameters that draw a part of an image, scaled to fill a canvas of the size.
        /// </summary>
        private static string GetPartParameters(Rectangle part, int orgWidth, int orgHeight, Size size)
        {
            // The part must have a positive width and height. The whole image is drawn scaled so
            // that the part lands on the canvas at 0,0. For example, the part 100,50 300x150 of a
            // 1000x800 image, drawn to 600x300, has a scale of 2. The whole image then goes to
            // Rect=-200,-100,1800,1500.
            double scaleX = (double)size.Width / part.Width;
            double scaleY = (double)size.Height / part.Height;
            int left = (int)Math.Round(-part.X * scaleX);
            int top = (int)Math.Round(-part.Y * scaleY);
            Rectangle whole = new Rectangle(left, top, (int)Math.Round(orgWidth * scaleX), (int)Math.Round(orgHeight * scaleY));
            return "Rect=" + GetRectangleText(whole) + " SrcRect=" + GetRectangleText(part);
        }

        private static Rectangle GetRectangle(Hashtable paramTable)
        {
            // X2 and Y2 are the right and bottom edges, not a width and height. X1=10, Y1=20,
            // X2=110, Y2=70 gives 100x50. A missing X2 or Y2 counts as 0.
            return Rectangle.FromLTRB(GetInt(paramTable, "X1", 0), GetInt(paramTable, "Y1", 0), GetInt(paramTable, "X2", 0), GetInt(paramTable, "Y2", 0));
        }

        /// <summary>
        /// ImageGlue's rectangle strings are "left,top,right,bottom".
        /// </summary>
        private static string GetRectangleText(Rectangle rectangle)
        {
            // Right and Bottom are X+Width and Y+Height, so the rectangle 10,20 100x50 is
            // "10,20,110,70".
            return rectangle.Left + "," + rectangle.Top + "," + rectangle.Right + "," + rectangle.Bottom;
        }

        #endregion

        #region Effects

        /// <summary>
        /// Runs the format's unsharp mask and effects on the canvas' image with LEADTOOLS, through a work file beside
        /// the target. Returns a new canvas with the result; the given one is disposed.
        /// </summary>
        private static Canvas ApplyRasterEffects(Canvas canvas, ConversionFormat format, string target)
        {
            // The work file is a png with a fresh name beside the target, so it keeps alpha and
            // two conversions never share a file.
            string workFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(target)), Guid.NewGuid().ToString("N") + ".png");
            try
            {
                // The canvas is saved before it is disposed, and disposed before LEADTOOLS loads
                // the file.
                canvas.SaveAs(workFile, "alpha=true");
                canvas.Dispose();

                RasterCodecs codecs = new RasterCodecs();
                using (RasterImage image = codecs.Load(workFile))
                {
                    if (format.UnsharpMask)
                    {
                        ApplyRasterEffect("UNSHARP MASK", null, image, codecs);
                    }
                    if (format.ImageEffects != null)
                    {
                        foreach (ImageEffect imageEffect in format.ImageEffects)
                        {
                            ApplyRasterEffect(imageEffect, image, codecs);
                        }
                    }
                    // Saved as a 32 bit png so the alpha channel goes back to ImageGlue.
                    codecs.Save(image, workFile, RasterImageFormat.Png, 32);
                }

                Canvas result = new Canvas();
                // The result is drawn into a new canvas before the finally block deletes the work
                // file.
                result.DrawFile(workFile, "");
                return result;
            }
            finally
            {
                // The work file is deleted on success and on failure. File.Delete does not throw
                // when the file was never written.
                File.Delete(workFile);
            }
        }

        /// <summary>
        /// Runs one of ImageVault's own effects, or an effect plug-in by "type, assembly" and xml settings.
        /// </summary>
        private static void ApplyRasterEffect(string effect, string settings, RasterImage image, RasterCodecs codecs)
        {
            Hashtable parameters = ParseParameters(settings);
            ImageEffectSettings defaults = new ImageEffectSettings(null, null, null, null);
            // Names are matched trimmed and in any case. Anything else falls through to the
            // plug-in branch below with the name untrimmed.
            switch (effect.Trim().ToUpper())
            {
                case "UNSHARP MASK":
                    int amount = (int)Math.Round(GetNumber(parameters, "Amount", defaults.UnsharpMaskSettings["Amount"]));
                    // Radius may be fractional. It is rounded up and kept at least 1, so 0.3
                    // becomes 1 and 2.1 becomes 3.
                    int radius = Math.Max(1, (int)Math.Ceiling(GetNumber(parameters, "Radius", defaults.UnsharpMaskSettings["Radius"])));
                    int threshold = (int)Math.Round(GetNumber(parameters, "Threshold", defaults.UnsharpMaskSettings["Threshold"]));
                    new UnsharpMaskCommand(amount, radius, threshold, UnsharpMaskCommandColorType.Rgb).Run(image);
                    return;
                case "GAUSSIAN BLUR":
                    new GaussianCommand(Math.Max(1, (int)Math.Ceiling(GetNumber(parameters, "Radius", "1")))).Run(image);
                    return;
                case "CONTRAST":
                    // The command takes ten times the percent, so an Amount of 25 becomes 250.
                    new ChangeContrastCommand((int)Math.Round(GetNumber(parameters, "Amount", defaults.ContrastSettings["Amount"]) * 10)).Run(image);
                    return;
                case "BRIGHTNESS":
                    // As with contrast, an Amount of 25 in percent becomes 250.
                    new ChangeIntensityCommand((int)Math.Round(GetNumber(parameters, "Amount", defaults.BrightnessSettings["Amount"]) * 10)).Run(image);
                    return;
                case "AUTOLEVELS":
                    new AutoColorLevelCommand().Run(image);
                    return;
            }

            //An effect plug-in, loaded as ImageEffect loads it
            ImageEffect imageEffect = new ImageEffect();
            imageEffect.Type = effect;
            imageEffect.Xml = settings;
            ApplyRasterEffect(imageEffect, image, codecs);
        }

        private static void ApplyRasterEffect(ImageEffect imageEffect, RasterImage image, RasterCodecs codecs)
        {
            // Effects that do not implement IRasterImageEffect cannot run on a RasterImage and
            // stop the whole operation.
            IRasterImageEffect rasterEffect = imageEffect.Effect as IRasterImageEffect;
            if (rasterEffect == null)
            {
                throw new NotSupportedException(String.Format("The effect {0} is not an {1}.", imageEffect.Type, typeof(IRasterImageEffect).FullName));
            }
            rasterEffect.ApplyEffect(image, codecs);
        }

        private static RasterImageFormat GetRasterFormat(string filename)
        {
            // A filename without an extension gives "" and so Unknown.
            switch (Path.GetExtension(filename).ToLower())
            {
                case ".png":
                    return RasterImageFormat.Png;
                case ".gif":
                    return RasterImageFormat.Gif;
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                    return RasterImageFormat.Jpeg;
                case ".bmp":
                    return RasterImageFormat.Bmp;
                case ".tif":
                case ".tiff":
                    return RasterImageFormat.Tif;
                default:
                    return RasterImageFormat.Unknown;
            }
        }

        private static string GetExtension(RasterImageFormat format)
        {
            switch (format)
            {
                case RasterImageFormat.Png:
                    return ".png";
                case RasterImageFormat.Gif:
                    return ".gif";
                case RasterImageFormat.Jpeg:
                // All JPEG subformats are saved with the one extension.
                case RasterImageFormat.Jpeg411:
                case RasterImageFormat.Jpeg422:
                    return ".jpg";
                case RasterImageFormat.Bmp:
                    return ".bmp";
                case RasterImageFormat.Tif:
                case RasterImageFormat.TifLzw:
                case RasterImageFormat.TifPackBits:
                case RasterImageFormat.TifJpeg:
                    return ".tif";
                default:
                    // Formats without a mapping throw, so ApplyImageEffect fails for images in any
                    // other format.
                    throw new NotSupportedException("No file type for the image format " + format + ".");
            }
        }

        #endregion

        #region Image mask

        /// <summary>
        /// The image mask of the scope, or null if it has none (the scope None never has one). The masks are
        /// DataFactory's ImageMaskSettings, the appSetting "ImageMaskSettings"
        /// ("imagepath=~/mask.png;scope=Default;operation=corners;mode=alpha;backgroundcolor=white|...").
        /// </summary>
        private static ImageMaskSettings GetImageMask(ImageScopes scope)
        {
            // The scope None returns before DataFactory is asked.
            if (scope == ImageScopes.None)
            {
                return null;
            }
            ImageMaskSettings imageMask = DataFactory.Instance.ImageMaskSettings.GetSettingsForScope(scope);

            // Check if image mask is enabled and an image exists
            if (imageMask == null ||
                imageMask.ImageMaskOperation == ImageMaskOperations.None ||
                GetImageMaskPath(imageMask) == null ||
                !File.Exists(GetImageMaskPath(imageMask)))
            {
                return null;
            }
            return imageMask;
        }

        private static string GetImageMaskPath(ImageMaskSettings imageMask)
        {
            // Paths starting with "~" are relative to the web application and are mapped to a
            // physical path; other paths are used as given.
            if (imageMask.ImagePath != null && imageMask.ImagePath.StartsWith("~"))
            {
                return HostingEnvironment.MapPath(imageMask.ImagePath);
            }
            return imageMask.ImagePath;
        }

        /// <summary>
        /// Draws the image mask over the canvas: a quarter of the mask in each corner, or the whole mask at the top
        /// left. In alpha mode the mask's grey levels are the opacity of its background color.
        /// </summary>
        private static void DrawImageMask(Canvas canvas, ImageMaskSettings imageMask)
        {
            // Load the image mask image
            Canvas mask = new Canvas();
            try
            {
                mask.DrawFile(GetImageMaskPath(imageMask), "");

                // Use image as an alpha mask -> Custom color -> Fill image transparent areas with color
                if (imageMask.ImageMaskMode == ImageMaskModes.Alpha)
                {
                    Color color = imageMask.BackgroundColor;
                    Canvas tempCanvas = new Canvas();
                    // ImageGlue takes colors as "R G B" with values 0 to 255.
                    tempCanvas.PaintColor = color.R + " " + color.G + " " + color.B;
                    tempCanvas.PenColor = tempCanvas.PaintColor;
                    tempCanvas.Width = mask.Width;
                    tempCanvas.Height = mask.Height;

                    // The whole temp canvas is filled with the background color. The mask's grey
                    // levels then become its alpha, so black is transparent and white shows the
                    // full color.
                    tempCanvas.DrawShape("rect", "Rect=0,0," + tempCanvas.Width + "," + tempCanvas.Height);
                    tempCanvas.SetChannel("alpha", mask);
                    // The original mask is no longer needed. After the swap the finally block
                    // disposes the colored canvas instead.
                    mask.Dispose();
                    mask = tempCanvas;
                }

                // Use a quarter of the image in each corner
                if (imageMask.ImageMaskOperation == ImageMaskOperations.Corners)
                {
                    // With an odd size the right and bottom halves get the extra pixel. For a mask
                    // 101 wide, the left half is 0..50 and the right half is 50..101.
                    int centerX = mask.Width / 2;
                    int centerY = mask.Height / 2;

                    // The top left corner of the main image
                    canvas.DrawCanvas(mask, "Mode=transparent Rect=" + GetRectangleText(new Rectangle(0, 0, mask.Width, mask.Height)) + " SrcRect=" + GetRectangleText(Rectangle.FromLTRB(0, 0, centerX, centerY)));

                    // The top right corner of the main image
                    canvas.DrawCanvas(mask, "Mode=transparent Rect=" + GetRectangleText(new Rectangle(canvas.Width - mask.Width, 0, mask.Width, mask.Height)) + " SrcRect=" + GetRectangleText(Rectangle.FromLTRB(centerX, 0, mask.Width, centerY)));

                    // The bottom left corner of the main image
                    canvas.DrawCanvas(mask, "Mode=transparent Rect=" + GetRectangleText(new Rectangle(0, canvas.Height - mask.Height, mask.Width, mask.Height)) + " SrcRect=" + GetRectangleText(Rectangle.FromLTRB(0, centerY, centerX, mask.Height)));

                    // The bottom right corner of the main image
                    canvas.DrawCanvas(mask, "Mode=transparent Rect=" + GetRectangleText(new Rectangle(canvas.Width - mask.Width, canvas.Height - mask.Height, mask.Width, mask.Height)) + " SrcRect=" + GetRectangleText(Rectangle.FromLTRB(centerX, centerY, mask.Width, mask.Height)));
                }
                else
                {
                    // Draw the whole image
                    canvas.DrawCanvas(mask, "Mode=transparent");
                }
            }
            finally
            {
                mask.Dispose();
            }
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Parses "Name=value" pairs separated by "," or "|"; names ignore case.
        /// </summary>
        private static Hashtable ParseParameters(string parameters)
        {
            Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            if (parameters != null)
            {
                // Empty pieces are dropped, so ",,X1=5|" gives one pair. Values cannot contain ","
                // or "|".
                foreach (string pair in parameters.Split(new char[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int index = pair.IndexOf('=');
                    // A piece without "=", or with "=" first, is skipped.
                    if (index > 0)
                    {
                        // A repeated name keeps its last value.
                        table[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
                    }
                }
            }
            return table;
        }

        private static double GetNumber(Hashtable paramTable, string name, string defaultValue)
        {
            string value = paramTable[name] as string;
            // An empty value counts as missing and takes the default.
            if (String.IsNullOrEmpty(value))
            {
                value = defaultValue;
            }
            // The invariant culture makes "1.5" parse the same on every server. Text that is no
            // number throws a FormatException.
            return Double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static int GetInt(Hashtable paramTable, string name, int defaultValue)
        {
            // Math.Round rounds halves to even, so "2.5" gives 2 and "3.5" gives 4.
            return (int)Math.Round(GetNumber(paramTable, name, defaultValue.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// An Exif value as text: numbers in the invariant culture, lists of them separated by ", "; null for raw bytes.
        /// </summary>
        private static string GetExifText(object value)
        {
            // byte[] is tested before Array, because a byte array is also an Array and would
            // otherwise become a list of numbers.
            if (value == null || value is byte[])
            {
                return null;
            }
            if (value is string)
            {
                return ((string)value).Trim();
            }
            if (value is Array)
            {
                string[] texts = new string[((Array)value).Length];
                for (int i = 0; i < texts.Length; i++)
                {
                    // Nested arrays are turned into text recursively. Null elements become empty
                    // entries in the joined text.
                    texts[i] = GetExifText(((Array)value).GetValue(i));
                }
                return String.Join(", ", texts);
            }
            // Numbers use "." as the decimal separator whatever the server culture.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
