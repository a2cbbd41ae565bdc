/*
 * Serves the script-callable web methods behind the browser image editor. Each call takes a file
 * name or image details from the client, does a conversion, effect or lookup through the shared
 * DataFactory singleton, and returns an HTML fragment, a URL or file information.
 * ImageManipulation, ReduceImageColors and ConvertImage follow one path: check that the user is
 * authenticated, choose Original or Temporary storage from the Temp flag, run the operation, then
 * pass the resulting file name through GetImageInfo and CreateImageUrl. Instance fields only hold
 * lazily filled caches, and every web method logs and rethrows any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using System.Management;

using System.Web.Services;
using System.ComponentModel;
using System.Web.Script.Serialization;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.WS.Ajax
{
    using ImageStoreNET.Controls;
    using ImageVault;
    using ImageVault.Providers;
    using log4net;
    using Se.AlteTec;
    using Se.AlteTec.Reflection;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Handling the phases in the image editing control.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [ToolboxItem(false)]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    public class AjaxEditImageService : AjaxBaseService
    {
        /// <summary>
        /// Cached copy of DataFactory.Instance.AllowOverrideMaxImageSize. It is only valid once
        /// _allowOverrideMaxSizeChecked is true.
        /// </summary>
        private bool _allowOverrideMaxSize;
        /// <summary>
        /// A bool has no "not loaded" value, and false is a real setting. This flag lets a false
        /// setting count as loaded too, so the data factory is read once per instance instead of on
        /// every access.
        /// </summary>
        private bool _allowOverrideMaxSizeChecked;

        /// <summary>
        /// Static logger shared by all instances. Each web method writes its arguments at debug
        /// level (guarded by IsDebugEnabled, so the strings are not built otherwise) and its
        /// failures at error level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AjaxEditImageService));

        /// <summary>
        /// Reads the setting on first access, then returns the cached value for the rest of this
        /// instance's life. The choice between the two message texts in GetImageToLargeMessage
        /// depends on it.
        /// </summary>
        protected bool AllowOverrideMaxSize
        {
            get
            {
                if (!_allowOverrideMaxSizeChecked)
                {
                    _allowOverrideMaxSize = DataFactory.Instance.AllowOverrideMaxImageSize;
                    _allowOverrideMaxSizeChecked = true;
                }
                return _allowOverrideMaxSize;
            }
        }

        private string _addWithCurrentSize;
        /// <summary>
        /// Lazily translated caption. A null field means "not yet translated", and the first access
        /// stores the result of TranslateClass.Translate.
        /// </summary>
        protected string AddWithCurrentSize
        {
            get
            {
                if (_addWithCurrentSize == null)
                {
                    _addWithCurrentSize = TranslateClass.Translate("ButtonAddWithCurrentSize");
                }
                return _addWithCurrentSize;
            }
        }

        private string _resizeThenAdd;
        /// <summary>
        /// Same lazy pattern as AddWithCurrentSize, holding the translated caption for resizing to
        /// the allowed size before adding.
        /// </summary>
        protected string ResizeThenAdd
        {
            get
            {
                if (_resizeThenAdd == null)
                {
                    _resizeThenAdd = TranslateClass.Translate("ButtonResizeToAllowedSizeAndAdd");
                }
                return _resizeThenAdd;
            }
        }

        private string _cancel;
        /// <summary>
        /// Same lazy pattern, holding the translated cancel caption.
        /// </summary>
        protected string Cancel
        {
            get
            {
                if (_cancel == null)
                {
                    _cancel = TranslateClass.Translate("ButtonCancel");
                }
                return _cancel;
            }
        }

        private string _imageToLargeMessage;
        /// <summary>
        /// Builds the warning for an image over the size limits. The template comes from
        /// AllowOverrideMaxSize, then $ImageWidth$ and $ImageHeight$ are filled from info and the
        /// two max placeholders from the settings. Example: a 3000x2000 image with MaxImageWidth
        /// 1024 and MaxImageHeight 0 gets 3000, 2000 and 1024, plus the translated unlimited word
        /// for the height. The finished text is stored in the field on the first call.
        /// </summary>
        protected string GetImageToLargeMessage(DataObjectFormatInformation info)
        {
            if (_imageToLargeMessage == null)
            {
                _imageToLargeMessage = AllowOverrideMaxSize ? TranslateClass.Translate("MessageMultipleImageToLarge") : TranslateClass.Translate("MessageMultipleImageToLargeNotAllowed");
                _imageToLargeMessage = _imageToLargeMessage.Replace("$ImageWidth$", info.Width + "");
                _imageToLargeMessage = _imageToLargeMessage.Replace("$ImageHeight$", info.Height + "");
                // A limit of zero or less counts as no limit, so the placeholder gets the
                // translated "unlimited" word instead of a number. The next line uses the same
                // rule for the height.
                _imageToLargeMessage = DataFactory.Instance.MaxImageWidth > 0 ? _imageToLargeMessage.Replace("$MaxImageWidth$", DataFactory.Instance.MaxImageWidth + "") : _imageToLargeMessage.Replace("$MaxImageWidth$", TranslateClass.Translate("UnlimitedDimensionValue"));
                _imageToLargeMessage = DataFactory.Instance.MaxImageHeight > 0 ? _imageToLargeMessage.Replace("$MaxImageHeight$", DataFactory.Instance.MaxImageHeight + "") : _imageToLargeMessage.Replace("$MaxImageHeight$", TranslateClass.Translate("UnlimitedDimensionValue"));
                // The C# literal "\\n" is the two characters backslash and n, not a newline.
                // Escaped line breaks in the translated text therefore become HTML br tags.
                _imageToLargeMessage = _imageToLargeMessage.Replace("\\n", "<br>");
            }
            return _imageToLargeMessage;
        }

        private string _warningImageSrc;
        /// <summary>
        /// Absolute URL of the exclamation icon: the configured host URL with a fixed relative path
        /// appended. Nothing is inserted between the two parts, so HostUrl must end with a
        /// separator for the path to be valid.
        /// </summary>
        protected string WarningImageSrc
        {
            get
            {
                if (_warningImageSrc == null)
                {
                    _warningImageSrc = DataFactory.Instance.IConfig.HostUrl() + "ImageStoreNet/Images/dialogExclamation.gif";
                }
                return _warningImageSrc;
            }
        }

        private string _imageMapsRemovalWarning;
        /// <summary>
        /// Lazily translated warning that image maps are removed when the image is resized.
        /// </summary>
        protected string ImageMapsRemovalWarning
        {
            get
            {
                if (_imageMapsRemovalWarning == null)
                {
                    _imageMapsRemovalWarning = TranslateClass.Translate("MessageImageMapsWillBeRemovedIfResizing");
                }
                return _imageMapsRemovalWarning;
            }
        }

        private ConversionFormat _webSafeFormat;
        /// <summary>
        /// Looks up the web-safe conversion format once. A probe format is built with id -1, the
        /// text "SYSTEM", type WebSafe and zero sizes, and the matching entry from all configured
        /// conversion formats is cached. If the lookup gives null, the field stays null and the
        /// lookup runs again on the next access. GetInsertFileInformation uses this format for its
        /// conversions.
        /// </summary>
        protected ConversionFormat WebSafeFormat
        {
            get
            {
                if (_webSafeFormat == null)
                {
                    var safeFormat = new ConversionFormat(-1, "SYSTEM", ConversionFormatTypes.WebSafe, 0, 0, 0, true, false, true);
                    _webSafeFormat = DataFactory.Instance.AllConversionFormats.GetMatchingConversionFormat(safeFormat);
                }
                return _webSafeFormat;
            }
        }

        /// <summary>
        /// Returns URL to original image
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        [WebMethod]
        public EditImageAjaxResponse GetDownloadURL(string Filename, int Id)
        {
            // Debug log of the requested name. The Id is not included.
            if (Log.IsDebugEnabled) Log.Debug(Filename);
            try
            {
                EditImageAjaxResponse resp = new EditImageAjaxResponse();

                // Problem with 2 monitors, the same images, one edited the other not.
                //  Solution: copy the file and add the ID to its name
                if (DataFactory.Instance.AddIdToContentDisposition)
                {
                    // The file is looked for in the current user's temporary folder, and any
                    // renamed copy is written next to it.
                    string path = DataFactory.Instance.GetFolderPath(ImageStorageTypes.Temporary, CurrentUser, -1);
                    // Keeps only the last path segment of the client value. For example,
                    // "x/y/photo.jpg" becomes "photo.jpg", so the file is found directly inside
                    // the temporary folder.
                    Filename = Path.GetFileName(Filename);
                    FileInfo tmpFile = new FileInfo(Path.Combine(path, Filename));
                    try
                    {
                        // The copy gets a name unique to each object id. Example: Id 42 and
                        // "photo.jpg" give "42_-_photo.jpg", so two editors open on the same file
                        // name each download their own copy.
                        string newFileName = String.Format("{0}_-_{1}", Id, Filename);
                        if (Log.IsDebugEnabled) Log.Debug("Copying file " + Filename + " to " + newFileName);
                        // FileInfo.CopyTo without the overwrite flag throws if the target already
                        // exists, for example on a second request for the same id and file. The
                        // catch then logs a warning, and Filename keeps its unprefixed value.
                        tmpFile.CopyTo(Path.Combine(path, newFileName));
                        // Reached only after a successful copy, so the URL names the prefixed copy
                        // only when that copy exists.
                        Filename = newFileName;
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Failed to copy file, ", e);
                    }
                }

                //Build the output URL
                UrlBuilder UrlB = UrlBuilder.Create();
                // Download URL for the Temporary store in Original format. In this response the
                // HTML field carries a bare URL, not markup.
                UrlB.Filename = Filename;
                UrlB.StorageType = ImageStorageTypes.Temporary;
                UrlB.ConversionFormatType = ConversionFormatTypes.Original;
                UrlB.Download = true;

                resp.HTML = UrlB.ToString();

                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack trace after
                // logging, so the client call still fails with the real error.
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Converts the image to Websafe and returns the file information
        /// </summary>
        /// <param name="info"></param>
        /// <param name="resize"></param>
        /// <returns></returns>
        [WebMethod]
        public FileInformation GetInsertFileInformation(DataObjectFormatInformation info, bool resize)
        {
            // Debug log of the image details and the resize flag.
            if (Log.IsDebugEnabled) Log.Debug(info + ", " + resize);
            try
            {
                // Lowercased file name without any directory. It is the working name for the
                // web-safe conversion and the name handed to the edited image store.
                var sFilename = Path.GetFileName(info.Filename).ToLower();

                /*
                 * If the source image is not WebSafe, we should convert it.
                 * However, we will upload the original image to ImageVault, thus we should use a new filename for the websafe image not to override anything (which probably would cause problems with case insensitive filesystems)
                 */
                if (!ImageUtil.IsImageWebSafe(sFilename, Path.GetExtension(sFilename), info.ColorSpace))
                {
                    //Remove any extensions from, the filename.
                    if (sFilename.LastIndexOf(".") >= 0)
                        sFilename = sFilename.Substring(0, sFilename.LastIndexOf("."));
                    //Add the new extension
                    sFilename += ConversionFormatTypeFactory.GetFormatExtension(ConversionFormatTypeFactory.GetConversionFormatType("WEBSAFE"), Path.GetExtension(info.Filename));

                    // The conversion source and target both live in the current user's Temporary
                    // folder, joined with an added "/". Before this, the extension was cut at the
                    // last dot and replaced by the web-safe extension. Example: "Photo.TIF"
                    // becomes "photo" plus that extension, while the source path keeps
                    // "Photo.TIF".
                    var workFolder = DataFactory.Instance.GetFolderPath(ImageStorageTypes.Temporary, DataFactory.Instance.ISecurity.CurrentUser(), 0) + "/";

                    // Uses the cached WebSafeFormat with no image scope. The source is named with
                    // the original-case file name, the target with the lowercased working name.
                    DataFactory.Instance.ImageConverter.ConvertImage(WebSafeFormat, workFolder + Path.GetFileName(info.Filename), workFolder + sFilename, ImageScopes.None);
                }

                //Put the image in the edited image store
                var imageStoreFilename = DataFactory.Instance.CopyToEditedImageStore(sFilename, CurrentUser);

                //Set the return values
                FileInformation fi = new FileInformation
                {
                    OriginalFilename = info.Filename,
                    OriginalFileExtension = info.Extension,
                    IsImage = info.IsImage,
                    AltText = "",
                    ID = (info.DataObjectID > 0 ? info.DataObjectID : 0),
                    Title = "",
                    AlbumName = ""
                };

                //Build the output URL
                UrlBuilder UrlB = UrlBuilder.Create();
                //Scale down to the maximum allowed size if resize is true
                if (resize)
                {
                    // Each factor is the limit divided by the actual size. A factor stays 1 when
                    // the limit or the size is zero or less. The smaller factor wins, so both
                    // limits hold. Example: limits 800x600 and an image of 1600x900 give 0.5 and
                    // 0.667, so the factor is 0.5 and the URL asks for 800x450.
                    double wideFactor = 1, heightFactor = 1, factor;
                    if (DataFactory.Instance.MaxImageWidth > 0 && info.Width > 0)
                        wideFactor = ((double)DataFactory.Instance.MaxImageWidth) / info.Width;
                    if (DataFactory.Instance.MaxImageHeight > 0 && info.Height > 0)
                        heightFactor = ((double)DataFactory.Instance.MaxImageHeight) / info.Height;
                    // which resizing factor is the lowest?
                    factor = (wideFactor < heightFactor) ? wideFactor : heightFactor;

                    // A factor of 1 or more means the image already fits. No size is then put in
                    // the URL, so images are only ever scaled down, never up.
                    if (factor < 1)
                    {
                        // Convert.ToInt32 rounds to the nearest integer, with ties going to the
                        // even value, rather than truncating. For example, 1001 * 0.5 = 500.5
                        // gives 500, and 1003 * 0.5 = 501.5 gives 502.
                        UrlB.Width = Convert.ToInt32(info.Width * factor);
                        UrlB.Height = Convert.ToInt32(info.Height * factor);
                    }
                }

                // The URL names the file returned by CopyToEditedImageStore in the Edited store,
                // not the temporary working file.
                UrlB.Filename = imageStoreFilename;

                // The id goes into the URL only for a positive data object id, the same rule used
                // for fi.ID, where anything else becomes 0.
                if (info.DataObjectID > 0) UrlB.Id = info.DataObjectID;

                // Edited storage in Original format. Any size set above is carried as URL width
                // and height, and the stored file is not resized.
                UrlB.StorageType = ImageStorageTypes.Edited;
                UrlB.ConversionFormatType = ConversionFormatTypes.Original;

                // URL is the only field set after the initializer. The others come from info or
                // are empty strings.
                fi.URL = UrlB.ToString();

                //end return results
                return fi;
            }
            catch (Exception ex)
            {
                // Logged and rethrown like the other web methods, so failures in conversion or
                // copying reach the client.
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the new toolbar for a specific tile.
        /// </summary>
        /// <param name="tileClicked"></param>
        /// <param name="toolClicked"></param>
        /// <param name="info"></param>
        /// <param name="_disableImgeMaps"></param>
        /// <returns></returns>
        [WebMethod]
        public EditImageAjaxResponse GetToolbar(
            AjaxEditImageControl.AjaxEditImageTiles tileClicked,
            AjaxEditImageControl.AjaxEditImageTools toolClicked,
            DataObjectFormatInformation info,
            bool _disableImgeMaps)
        {
            // Debug log of the tile, the tool, the image details and the image map flag.
            if (Log.IsDebugEnabled) Log.Debug(tileClicked + ", " + toolClicked + ", " + info + ", " + _disableImgeMaps);
            try
            {
                // resp.HTML is built from two parts in order: first the tab strip for the clicked
                // tile, then the panel for the clicked tool.
                EditImageAjaxResponse resp = new EditImageAjaxResponse();
                StringBuilder sb = new StringBuilder();

                // Tile values other than Standard and SpecialEffects add no tab strip, but the
                // tool panel below is still built.
                switch (tileClicked)
                {
                    // Each tab gets class "selected" when it matches toolClicked. Its link calls
                    // the client function ToolClicked with the enum member's name as text and
                    // returns false to cancel the "#" navigation.
                    case AjaxEditImageControl.AjaxEditImageTiles.Standard:
                        sb.Append("<ul class=\"tabs_buttons\">");
                        sb.Append("<li id=\"m-storlek\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.ChangeSize) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.ChangeSize + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageChangeSize") + "</span></a></li>");
                        sb.Append("<li id=\"m-storlek\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Convert) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Convert + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageConvert") + "</span></a></li>");
                        sb.Append("<li id=\"m-rotera\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Rotate) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Rotate + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageRotate") + "</span></a></li>");
                        sb.Append("<li id=\"m-beskar\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Crop) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Crop + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageCrop") + "</span></a></li>");
                        // The image map tab is left out when image maps are disabled. The other
                        // Standard tabs are always shown.
                        if (!_disableImgeMaps)
                            sb.Append("<li id=\"m-imagemap\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.ImageMap) ? "class=\"selected\"" : "") + "><a href=\"#\" id=\"ImageMapButton\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.ImageMap + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageImageMap") + "</span></a></li>");
                        sb.Append("<li id=\"m-bildinfo\" " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Information) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Information + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/EditImage/ImageDetailHeading") + "</span></a></li>");
                        sb.Append("</ul>");
                        break;
                    // Special effects tabs use the same selected rule and link pattern, but their
                    // list items have no ids.
                    case AjaxEditImageControl.AjaxEditImageTiles.SpecialEffects:
                        sb.Append("<ul class=\"tabs_buttons\">");
                        sb.Append("<li " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.AutoLevels) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.AutoLevels + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Levels") + "</span></a></li>");
                        sb.Append("<li " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Brightness) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Brightness + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Brightness") + "</span></a></li>");
                        sb.Append("<li " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.Contrast) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.Contrast + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Contrast") + "</span></a></li>");
                        sb.Append("<li " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.UnsharpMask) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.UnsharpMask + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/UnsharpMask") + "</span></a></li>");
                        sb.Append("<li " + ((toolClicked == AjaxEditImageControl.AjaxEditImageTools.GreyScale) ? "class=\"selected\"" : "") + "><a href=\"#\" onclick=\"ToolClicked('" + AjaxEditImageControl.AjaxEditImageTools.GreyScale + "');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ButtonGrayScaleImage") + "</span></a></li>");
                        sb.Append("</ul>");
                        break;
                }


                // The second switch does not depend on the tile. It appends the panel for the
                // chosen tool, and for ChangeSize, Convert, Crop and ImageMap it also puts a
                // script string in ClientSideCallback.
                switch (toolClicked)
                {
                    // Rotation buttons pass fixed parameter strings to the client Action function:
                    // "Angle=-90" for left, "Angle=90" for right, and empty parameters for MIRROR
                    // and FLIP.
                    case AjaxEditImageControl.AjaxEditImageTools.Rotate:
                        sb.Append("<div class=\"redigera_dialog\"><ul class=\"tabs_buttons\">");
                        sb.Append("<li><a href=\"#\" onclick=\"Action('ROTATE', 'Angle=-90', true, 'none');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ButtonRotateImageLeft") + "</span></a></li>");
                        sb.Append("<li><a href=\"#\" onclick=\"Action('ROTATE', 'Angle=90', true, 'none');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ButtonRotateImageRight") + " </span></a></li>");
                        sb.Append("<li><a href=\"#\" onclick=\"Action('MIRROR', '', true, 'none');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageMirror") + "</span></a></li>");
                        sb.Append("<li><a href=\"#\" onclick=\"Action('FLIP', '', true, 'none');return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/UndoInformationMessageFlip") + "</span></a></li>");
                        sb.Append("</ul></div>");
                        break;
                    // GreyScale shows only an OK button. It calls the client ReduceImageColors
                    // with palette "grayscale", 256 colors and true, in the same order as this
                    // class's Palette, NumberOfColors and Temp arguments.
                    case AjaxEditImageControl.AjaxEditImageTools.GreyScale:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span class=\"tabs_buttons applybutton_first\"><a href=\"#\" onclick=\"ReduceImageColors('grayscale', '256', true);return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        break;
                    // ChangeSize shows empty width, height and resolution inputs that report key
                    // presses to changeSize_keyUp with their own ids. The empty em elements
                    // maxSize and maxResolution are left unfilled here.
                    case AjaxEditImageControl.AjaxEditImageTools.ChangeSize:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span><label for=\"inputCSwidth\">");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ImageDimension", "Dimension"));
                        sb.Append(":</label>");
                        sb.Append("<input type=\"text\" name=\"width\" id=\"inputCSwidth\" onkeyup=\"changeSize_keyUp(event , 'inputCSwidth')\" class=\"storlek\" />");
                        sb.Append("x");
                        sb.Append("<input type=\"text\" name=\"height\" id=\"inputCSheight\" onkeyup=\"changeSize_keyUp(event ,'inputCSheight')\" class=\"storlek\" />");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/PixelsUnit", "pixels"));
                        sb.Append("<em id=\"maxSize\"></em></span>");
                        sb.Append("<span><label for=\"inputCSresolution\">");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ImageResolution", "Resolution"));
                        sb.Append(":</label>");
                        sb.Append("<input type=\"text\" name=\"resolution\" id=\"inputCSresolution\" onkeyup=\"changeSize_keyUp(event ,'inputCSresolution')\" class=\"storlek\" />");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/Units/Resolution", "dpi"));
                        sb.Append("<em id=\"maxResolution\"></em></span>");
                        sb.Append("<span class=\"tabs_buttons applybutton\"><a href=\"#\" onclick=\"changeSize_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        // The callback can be set before the closing div is appended, because HTML
                        // and callback are only read after the switch finishes.
                        resp.ClientSideCallback = "changeSize_initParameters();";
                        sb.Append("</div>");
                        break;
                    // Convert lists one option for each name from GetSupportedImageFormats,
                    // followed by four fixed quality levels.
                    case AjaxEditImageControl.AjaxEditImageTools.Convert:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span><label for=\"inputCf\">");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ConversionFormat"));
                        sb.Append("</label>");
                        sb.Append("<select class=\"convert\" id=\"inputCf\" name=\"toFormat\">");
                        foreach (string item in DataFactory.Instance.GetSupportedImageFormats())
                        {
                            sb.Append("<option value=" + item + ">" + item + "</option>");
                        }
                        sb.Append("</select></span>");
                        sb.Append("<span><label for=\"inputCq\">");
                        sb.Append(TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/CompressiopnQualityLabel", "Convert to"));
                        sb.Append("</label>");
                        sb.Append("<select class=\"convert\" id=\"inputCq\" name=\"toFormat\">");
                        // The option values are quality percentages 100, 80, 60 and 40.
                        // ConvertImage only applies a compressionQuality greater than 0.
                        sb.Append("<option value=\"100\">" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/CompressionQualityMax") + "</option>");
                        sb.Append("<option value=\"80\">" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/CompressionQualityHigh") + "</option>");
                        sb.Append("<option value=\"60\">" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/CompressionQualityMedium") + "</option>");
                        sb.Append("<option value=\"40\">" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/CompressionQualityLow") + "</option>");
                        sb.Append("</select></span>");
                        sb.Append("<span class=\"tabs_buttons applybutton\"><a href=\"#\" onclick=\"convert_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        resp.ClientSideCallback = "convert_initParameters();";
                        break;
                    // Crop and ImageMap show the same translated crop instruction text. They
                    // differ only in the span id and in which toggle script comes back as the
                    // callback.
                    case AjaxEditImageControl.AjaxEditImageTools.Crop:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<div id=\"selectionMessageTable\" style=\"display: visible;\" >");
                        sb.Append("<span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/CropingInfoText") + "</span>");
                        sb.Append("</div>");
                        sb.Append("</div>");
                        resp.ClientSideCallback = "ToggleCrop(\"on\");";
                        break;
                    case AjaxEditImageControl.AjaxEditImageTools.ImageMap:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<div id=\"selectionMessageTable\" style=\"display: visible;\" >");
                        sb.Append("<span id=\"imageMapMessageSpan\">" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/CropingInfoText") + "</span>");
                        sb.Append("</div>");
                        sb.Append("</div>");
                        resp.ClientSideCallback = "ToggleImageMapMode(\"on\");";
                        break;
                    // Information shows a table of the current file from info, then the stored
                    // object's details when DataObjectID resolves to an object.
                    case AjaxEditImageControl.AjaxEditImageTools.Information:
                        sb.Append("<div class=\"fileInformationEditor\"><div class=\"inner\">");
                        sb.Append("<table class=\"IV-Table\" width=\"620\">");
                        sb.Append("<tr><td colspan=\"2\" class=\"IV-SectionHeading\">" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/CurrentImageHeading") + ":</td></tr>");

                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatFormat") + ":</td><td>" + info.Format + "</td></tr>");
                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatWidth") + ":</td><td>" + info.Width + "px</td></tr>");
                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatHeight") + ":</td><td>" + info.Height + "px</td></tr>");
                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatFilesize") + ":</td><td>" + DataFactory.ConvertFileSize(info.FileSize) + "</td></tr>");
                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatColorDepth") + ":</td><td>" + info.Depth + "</td></tr>");
                        sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditor/ImageFormatResolution") + ":</td><td>" + info.Resolution + "</td></tr>");

                        DataObject dataObject;
                        // The object comes back through the out parameter. When it is null, the
                        // table keeps only the current-image rows.
                        DataFactory.Instance.GetDataObject(info.DataObjectID, out dataObject);

                        if (dataObject != null)
                        {
                            //Original Image:
                            sb.Append("<tr><td colspan=\"2\" class=\"IV-SectionHeading\">" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/OriginalImageHeading") + ":</td></tr>");

                            // Stored text values are HTML-encoded before they go into the markup.
                            // Numeric ids are written as they are.
                            sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageTitle") + ":</td><td>" + HttpUtility.HtmlEncode(dataObject.MetaDataDefaultValue) + "</td></tr>");
                            sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageID") + ":</td><td>" + dataObject.Id + "</td></tr>");
                            // Album name and album id rows only appear when the object has an
                            // album.
                            if (dataObject.Album != null)
                            {
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbum") + ":</td><td>" + HttpUtility.HtmlEncode(dataObject.Album.TranslatedName) + "</td></tr>");
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageAlbumID") + ":</td><td>" + dataObject.AlbumId + "</td></tr>");
                            }

                            // The format cell shows Format for images and the upper-cased original
                            // file extension for anything else.
                            sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Format") + "</td><td>" + (dataObject.IsImage ? dataObject.Format : dataObject.OriginalFileExtension.ToUpper()) + "</td></tr>");
                            if (dataObject.IsImage)
                            {
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Width") + "</td><td>" + dataObject.Width + "px</td></tr>");
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Height") + "</td><td>" + dataObject.Height + "px</td></tr>");
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Resolution") + "</td><td>" + dataObject.FormatInfo.Resolution + "</td></tr>");
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Depth") + "</td><td>" + dataObject.FormatInfo.Depth + "</td></tr>");
                            }
                            sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/OriginalName") + "</td><td>" + HttpUtility.HtmlEncode(dataObject.OriginalFilename) + "</td></tr>");
                            // The file size row only appears when FormatInfo is present, and uses
                            // the same ConvertFileSize formatting as the current-image row.
                            if (dataObject.FormatInfo != null)
                            {
                                sb.Append("<tr><td>" + TranslateClass.Translate("/ImageStoreEPi/ImageFormat/Filesize") + "</td><td>" + DataFactory.ConvertFileSize(dataObject.FormatInfo.FileSize) + "</td></tr>");
                            }

                            sb.Append("<tr><td colspan=\"2\"><br>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/MetadataHeading") + ":</td></tr>");
                            // A positive AlbumId selects the album's metadata list; otherwise the
                            // object's own metadata is used. In both cases, items whose value is
                            // null or empty are skipped.
                            if (dataObject.AlbumId > 0)
                            {
                                //Load album metadata
                                MetaDataList metaData = dataObject.AlbumMetaData;
                                foreach (MetaData metaDataItem in metaData)
                                {
                                    if (!String.IsNullOrEmpty(metaDataItem.Value))
                                    {
                                        sb.Append("<tr><td>" + HttpUtility.HtmlEncode(metaDataItem.Name) + ":</td><td>" + HttpUtility.HtmlEncode(metaDataItem.Value) + "</td></tr>");
                                    }
                                }
                            }
                            else
                            {
                                //Load image metadata
                                MetaDataList metaData = dataObject.MetaData;
                                foreach (MetaData metaDataItem in metaData)
                                {
                                    if (!String.IsNullOrEmpty(metaDataItem.Value))
                                    {
                                        sb.Append("<tr><td>" + HttpUtility.HtmlEncode(metaDataItem.Name) + ":</td><td>" + HttpUtility.HtmlEncode(metaDataItem.Value) + "</td></tr>");
                                    }
                                }
                            }

                            // The categories section only appears for a non-null, non-empty list.
                            // Names are joined with ", " by writing the separator before every
                            // name except the first, so three categories give "A, B, C".
                            if (dataObject.Categories != null &&
                                dataObject.Categories.Count > 0)
                            {
                                sb.Append("<tr><td colspan=\"2\"><br>" + TranslateClass.Translate("/ImageStoreEPi/EditImageStore/ShowImage/ImageCategories") + ":</td></tr>");

                                sb.Append("<tr><td colspan=\"2\">");

                                for (int i = 0; i < dataObject.Categories.Count; i++)
                                {
                                    if (i > 0) sb.Append(", ");
                                    sb.Append(HttpUtility.HtmlEncode(dataObject.Categories[i].TranslatedName));
                                }
                                sb.Append("</td></tr>");
                            }
                        }


                        sb.Append("</table>");

                        sb.Append("</div></div>");
                        break;
                    // UnsharpMask shows Amount, Radius and Threshold inputs prefilled from the
                    // configured settings under those keys. The values are written into the value
                    // attribute as they are.
                    case AjaxEditImageControl.AjaxEditImageTools.UnsharpMask:
                        var settings = DataFactory.Instance.ImageEffectSettings.UnsharpMaskSettings;
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span><label for=\"amount\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Amount") + ":</label>");
                        sb.Append("<input type=\"text\" name=\"amount\" id=\"amount\" class=\"storlek\" value=\"" + settings["Amount"] + "\" />");
                        sb.Append("%</span>");
                        sb.Append("<span><label for=\"pixels\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Radius") + ":</label>");
                        sb.Append("<input type=\"text\" name=\"radius\" id=\"radius\" class=\"storlek\" value=\"" + settings["Radius"] + "\" />");
                        sb.Append("pixels</span>");
                        sb.Append("<span><label for=\"threshold\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Threshold") + ":</label>");
                        sb.Append("<input type=\"text\" name=\"threshold\" id=\"threshold\" class=\"storlek\" value=\"" + settings["Threshold"] + "\" />");
                        sb.Append("levels</span>");
                        sb.Append("<span class=\"tabs_buttons applybutton\"><a href=\"#\" onclick=\"unsharpMask_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        break;
                    // AutoLevels has no inputs, only an OK button that calls autoLevels_ok.
                    case AjaxEditImageControl.AjaxEditImageTools.AutoLevels:
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span class=\"tabs_buttons applybutton_first\"><a href=\"#\" onclick=\"autoLevels_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        break;
                    // Brightness and Contrast each show a single Amount input prefilled from their
                    // own settings, with separate OK handlers.
                    case AjaxEditImageControl.AjaxEditImageTools.Brightness:
                        var brightnessSettings = DataFactory.Instance.ImageEffectSettings.BrightnessSettings;
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span><label for=\"amount\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Amount") + ":</label>");
                        sb.Append("<input type=\"text\" name=\"Amount\" id=\"Amount\" class=\"storlek\" value=\"" + brightnessSettings["Amount"] + "\" />");
                        sb.Append("%</span>");
                        sb.Append("<span class=\"tabs_buttons applybutton\"><a href=\"#\" onclick=\"brightness_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        break;
                    case AjaxEditImageControl.AjaxEditImageTools.Contrast:
                        var contrast = DataFactory.Instance.ImageEffectSettings.ContrastSettings;
                        sb.Append("<div class=\"redigera_dialog fade\">");
                        sb.Append("<span><label for=\"textfield\">" + TranslateClass.Translate("/ImageStoreEPi/Edit/SpecialEffects/Amount") + ":</label>");
                        sb.Append("<input type=\"text\" name=\"Amount\" id=\"Amount\" class=\"storlek\" value=\"" + contrast["Amount"] + "\" />");
                        sb.Append("%</span>");
                        sb.Append("<span class=\"tabs_buttons applybutton\"><a href=\"#\" onclick=\"contrast_ok();return false;\"><span>" + TranslateClass.Translate("/ImageStoreEPi/Application/ImageEditorConvertDialog/ButtonOK", "OK") + "</span></a></span>");
                        sb.Append("</div>");
                        break;
                    default:
                        if (toolClicked != AjaxEditImageControl.AjaxEditImageTools.None)
                        {
                            sb.Append(toolClicked + " has not yet been implemented");
                        }
                        break;
                }

                // HTML can be empty, for example when the tile adds no tabs and the tool is None.
                resp.HTML = sb.ToString();

                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Reloads an existing file into the editor. The file's information and img markup are
        /// rebuilt from filename, and the undo flag plus the optional script are passed back
        /// unchanged. dataObjectID only affects the URL and the rights check.
        /// </summary>
        [WebMethod]
        public EditImageAjaxResponse GetImageByName(string filename, bool isUndo, string clientSideUndoScript, int applicationMode2, int dataObjectID)
        {
            // Debug log of the arguments. dataObjectID is not included.
            if (Log.IsDebugEnabled) Log.Debug(filename + ", " + isUndo + ", " + clientSideUndoScript + ", " + applicationMode2);
            try
            {
                EditImageAjaxResponse resp = new EditImageAjaxResponse();

                // GetImageInfo must run before CreateImageUrl, because the URL is built from the
                // editor file name and sizes it fills in.
                resp.InfoObject = GetImageInfo(filename);

                resp.HTML = CreateImageUrl(resp.InfoObject, applicationMode2, dataObjectID);

                //set undo parameter
                resp.IsUndo = isUndo;
                // A null or empty script leaves ClientSideCallback unset, so no script comes back
                // with the response.
                if (!String.IsNullOrEmpty(clientSideUndoScript))
                {
                    resp.ClientSideCallback = clientSideUndoScript;
                }

                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Edit an image with one manipulation.
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="Effect"></param>
        /// <param name="Parameters"></param>
        /// <param name="Temp"></param>
        /// <param name="Scope"></param>
        /// <returns></returns>
        [WebMethod]
        public EditImageAjaxResponse ImageManipulation(string Filename, string Effect, string Parameters, bool Temp, string Scope, int applicationMode2, int dataObjectID)
        {
            // Debug log of the arguments. dataObjectID is not included.
            if (Log.IsDebugEnabled) Log.Debug(Filename + ", " + Effect + ", " + Parameters + ", " + Temp + ", " + Scope + ", " + applicationMode2);
            try
            {
                EditImageAjaxResponse resp = new EditImageAjaxResponse();

                //set correct user
                CMS.Data.User user = DataFactory.Instance.ISecurity.CurrentUser();
                // Authentication is checked before any file work. An unauthenticated caller gets
                // an ApplicationException holding the method's full name and the translated
                // no-access text, which the outer catch logs and rethrows.
                if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated())
                {
                    throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\n" + TranslateClass.Translate("/ImageStoreEPi/Application/NoAccess"));
                }

                //set storage type
                ImageStorageTypes storage = ImageStorageTypes.Original;
                // Temp selects the Temporary store, otherwise Original. Only the non-effect branch
                // below receives this choice.
                if (Temp) storage = ImageStorageTypes.Temporary;

                string filenameResponse;
                // Effect names are compared after ToUpper, so "Brightness" and "BRIGHTNESS" both
                // take the effect branch. A null Effect throws here and follows the same
                // log-and-rethrow path.
                if (Effect.ToUpper() == "UNSHARP MASK" ||
                    Effect.ToUpper() == "GAUSSIAN BLUR" ||
                    Effect.ToUpper() == "CONTRAST" ||
                    Effect.ToUpper() == "AUTOLEVELS" ||
                    Effect.ToUpper() == "BRIGHTNESS"
                )
                {
                    // The five named effects go through ApplyImageEffect with the raw parameter
                    // string. No storage type or scope is passed on this path.
                    filenameResponse = DataFactory.Instance.ApplyImageEffect(Filename, Effect, Parameters, user);
                }
                else
                {
                    // manipulate image
                    filenameResponse = DataFactory.Instance.ImageManipulation(Filename, Effect, Parameters, storage, user, UrlBuilder.ParseImageScopes(Scope));
                }

                // Both branches return the name of the resulting file, which is then described and
                // rendered the same way.
                resp.InfoObject = GetImageInfo(filenameResponse);

                resp.HTML = CreateImageUrl(resp.InfoObject, applicationMode2, dataObjectID);
                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Do a image conversion, using a color palette.
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="Palette"></param>
        /// <param name="NumberOfColors"></param>
        /// <param name="Temp"></param>
        /// <returns></returns>
        [WebMethod(Description = "Reduce colors in image.")]
        public EditImageAjaxResponse ReduceImageColors(string Filename, string Palette, int NumberOfColors, bool Temp, int applicationMode2, int dataObjectID)
        {
            // Debug log of the arguments. dataObjectID is not included.
            if (Log.IsDebugEnabled) Log.Debug(Filename + ", " + Palette + ", " + NumberOfColors + ", " + Temp + ", " + applicationMode2);
            try
            {
                EditImageAjaxResponse resp = new EditImageAjaxResponse();

                //set correct user
                CMS.Data.User user = DataFactory.Instance.ISecurity.CurrentUser();
                // The same authentication guard as ImageManipulation, thrown before the storage
                // choice and any color reduction.
                if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated())
                {
                    throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\n" + TranslateClass.Translate("/ImageStoreEPi/Application/NoAccess"));
                }

                //set storage type
                ImageStorageTypes storage = ImageStorageTypes.Original;
                // Temp chooses Temporary over Original storage for the reduced result.
                if (Temp) storage = ImageStorageTypes.Temporary;

                // manipulate image
                string filenameResponse = DataFactory.Instance.ReduceImageColors(Filename, Palette, NumberOfColors, storage, user);

                // The reduced file's name goes through the same GetImageInfo and CreateImageUrl
                // path as the other edits.
                resp.InfoObject = GetImageInfo(filenameResponse);

                resp.HTML = CreateImageUrl(resp.InfoObject, applicationMode2, dataObjectID);
                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Convert image with height, weigth and format parameters.
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="Format"></param>
        /// <param name="Height"></param>
        /// <param name="Width"></param>
        /// <param name="Temp">Should save in image store as original or temp</param>
        /// <param name="Scope"></param>
        /// <returns></returns>
        [WebMethod(Description = "Convert an image.")]
        public EditImageAjaxResponse ConvertImage(string Filename, string Format, int Height, int Width, int dpi, bool keepAspectRatio, bool unsharpMask, bool Temp, string Scope, int compressionQuality, int applicationMode2, int dataObjectID)
        {
            // Debug log of every argument except dataObjectID.
            if (Log.IsDebugEnabled) Log.Debug(Filename + ", " + Format + ", " + Height + ", " + Width + ", " + dpi + ", " + keepAspectRatio + ", " + unsharpMask + ", " + Temp + ", " + Scope + ", " + compressionQuality + ", " + applicationMode2);
            try
            {
                EditImageAjaxResponse resp = new EditImageAjaxResponse();

                //set correct user
                CMS.Data.User user = DataFactory.Instance.ISecurity.CurrentUser();
                // Same authentication guard, placed before the conversion format is built or
                // matched.
                if (!DataFactory.Instance.ISecurity.IsCurrentUserAuthenticated())
                {
                    throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\n" + TranslateClass.Translate("/ImageStoreEPi/Application/NoAccess"));
                }

                // Builds a target format from the client values: id 0, a null second argument, and
                // the type mapped from the Format text, plus height, width, dpi and the two flags.
                ConversionFormat newFormat = new ConversionFormat(0, null, ConversionFormatTypeFactory.GetConversionFormatType(Format), Height, Width, dpi, keepAspectRatio, unsharpMask, true);
                // A quality of zero or less leaves the constructed format's own compression
                // quality unchanged.
                if (compressionQuality > 0) newFormat.CompressionQuality = compressionQuality;
                // The built format is replaced by the matching system format, and the conversion
                // uses that matched format.
                newFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(newFormat);


                //set storage type
                ImageStorageTypes storage = ImageStorageTypes.Original;
                if (Temp) storage = ImageStorageTypes.Temporary;

                //convert image
                string convertedFilename = DataFactory.Instance.ConvertImage(Filename, newFormat, storage, user, UrlBuilder.ParseImageScopes(Scope));

                // Describes the converted file and points the editor at its editor-safe version.
                resp.InfoObject = GetImageInfo(convertedFilename);

                resp.HTML = CreateImageUrl(resp.InfoObject, applicationMode2, dataObjectID);
                // The same script is returned now as the callback and is also kept on InfoObject
                // as ClientSideUndoScript, so it travels with this image's information.
                resp.ClientSideCallback = "changeSize_initParameters();";
                resp.InfoObject.ClientSideUndoScript = "changeSize_initParameters();";

                //end return results
                return resp;
            }
            catch (Exception ex)
            {
                Log.Error("Error converting image", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the information of the real file, with the Editor fields pointing at an
        /// editor-safe version in Temporary storage. Width and Height still describe the source
        /// file, while EditorWidth and EditorHeight give the editor version's size.
        /// </summary>
        private static DataObjectFormatInformation GetImageInfo(string filename)
        {
            DataObjectFormatInformation sourceInfo = ImageUtil.GetImageInformation(filename, true);
            DataObjectFormatInformation responseInfo = ImageUtil.GetEditorSafeImage(sourceInfo, ImageStorageTypes.Temporary);

            // Only the editor version's name and size are copied across. Every other field stays
            // that of the source file.
            sourceInfo.EditorFilename = responseInfo.Filename;
            sourceInfo.EditorHeight = responseInfo.Height;
            sourceInfo.EditorWidth = responseInfo.Width;
            return sourceInfo;
        }

        /// <summary>
        /// Returns markup, not a bare URL: optional warning spans first, then the img tag.
        /// </summary>
        private static string CreateImageUrl(DataObjectFormatInformation info, int applicationMode2, int dataObjectId)
        {
            StringBuilder sb = new StringBuilder();
            //build Url
            UrlBuilder UrlB = UrlBuilder.Create();
            // The image URL points at the editor file in Temporary storage as WebSafe. The id is
            // set even when it is zero or less.
            UrlB.Id = dataObjectId;
            UrlB.Filename = info.EditorFilename;
            UrlB.StorageType = ImageStorageTypes.Temporary;
            UrlB.ConversionFormatType = ConversionFormatTypes.WebSafe;

            // The size warning is skipped when bit 128 of applicationMode2 is set. Otherwise the
            // source Width and Height (not the editor size) are checked against the limits, and a
            // limit of zero turns off that side. Example: a 1024 width limit and a 1200x500 image
            // give the warning.
            if ((applicationMode2 & 128) != 128)
            {
                if ((DataFactory.Instance.MaxImageWidth > 0 && info.Width > DataFactory.Instance.MaxImageWidth) ||
                    (DataFactory.Instance.MaxImageHeight > 0 && info.Height > DataFactory.Instance.MaxImageHeight))
                {
                    sb.Append("<span class=\"warning\">" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/Application/ImageEditor/MessageImageToLargeChange") + "</span>");
                }
            }

            // The rights check only runs for a positive object id when legacy URLs are off. The
            // largest side is passed as the size, so a 1200x800 image passes 1200.
            if ((dataObjectId > 0) && (!DataFactory.Instance.UseLegacyUrls))
            {
                var sec = new AlbumViewRightsProvider(DataFactory.ImageVaultConnStr);
                ImageRight rights = sec.GetRightsForDataObject(null, null, false, dataObjectId, 0, Math.Max(info.Width, info.Height));
                // If bit 2 of the returned rights is not set, a second warning span is added
                // before the image.
                if (((int)rights & 2) != 2)
                {
                    sb.Append("<span class=\"everyoneCanNotSeeWarning\">" + TranslateClass.TranslateWithEnglishFallback("/ImageStoreEPi/Application/ImageEditor/EveryoneCanNotSeeWarning") + "</span>");
                }
            }

            // UrlB becomes text through its ToString during concatenation. The fixed element id
            // daImage is the same in every response.
            sb.Append("<img id=\"daImage\" src=\"" + UrlB + "\" >");

            return sb.ToString();
        }
    }
}
