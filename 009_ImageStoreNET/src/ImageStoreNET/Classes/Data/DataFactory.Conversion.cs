using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using WebSupergoo.ImageGlue5;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.Drawing;
using Se.AlteTec.IO;
using Se.AlteTec.Xml;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {

        #region Singleton pattern
        private static DataFactory _instance = null;
        #endregion

        #region Static fields
        /// <summary>
        /// Static, so these values are shared by every DataFactory in the application domain.
        /// </summary>
        private static string _imageVaultConnStr = null;
        private static bool _webServiceIsOnDedicatedServerChecked = false;
        #endregion

        /// <summary>
        /// Converts an image to the specified format.
        /// </summary>
        /// <param name="filename">Filename of image to convert.</param>
        /// <param name="format">Format to convert to.</param>
        /// <param name="type">Specifies where the imagefile can be found.</param>
        /// <param name="user">The user that requested this operation.</param>
        /// <returns>The filename of the converted image.</returns>
        public string ConvertImage(string filename, ConversionFormat format, ImageStorageTypes type, User user, ImageScopes scope)
        {
            //Get image data and sort out physical paths of the involved images.
            System.IO.FileInfo origImage = this.GetFile(filename, type, user);
            string extension = ConversionFormatTypeFactory.GetFormatExtension(format.ConversionFormatType, origImage);

            //No extension were found to use in the converted file.
            if (extension == null) throw new NotSupportedException("Can not convert to format " + format.ConversionFormatType.ToString() + ". Operation aborted.");

            //Get logical path of final image
            System.IO.FileInfo convertedImageFile = this.GetTempFile(user, extension);

            //The image converter sizes the image, applies the format's effects and the image mask, and saves it
            string converted = ImageConverter.ConvertImage(format, origImage.FullName, convertedImageFile.FullName, scope);
            // The converter may write to a different path than the one it was given. An empty
            // result keeps the temp file chosen above.
            if (!string.IsNullOrEmpty(converted))
                convertedImageFile = new FileInfo(converted);

            // The ICC step runs after conversion so it works on the already sized and masked file.
            // It writes a second temp file rather than overwriting.
            if(EnableICCProfiles && format.ICCProfile != null)
                 convertedImageFile = ApplyICCProfile(format, convertedImageFile, user, extension);

            // Only the file name is returned. Callers resolve it against the temporary store.
            return convertedImageFile.Name;
        }

        /// <summary>
        /// Returns the input unchanged when the format has no profile. Otherwise it writes a CMYK
        /// copy to a new temp file and returns that file.
        /// </summary>
        private FileInfo ApplyICCProfile(ConversionFormat format, FileInfo image, User user, string extension)
        {
            if (format.ICCProfile != null)
            {
                string param = "colorspace=cmyk colorprofile='";
                param += Path.Combine(Instance.ICCProfileFolder.FullName, format.ICCProfile);
                param += "'";

                Canvas canvas = new Canvas();
                FileInfo destImage = this.GetTempFile(user, extension);
                
                canvas.DrawFile(image.FullName, "");
                canvas.SaveAs(destImage.FullName, param);

                // FileInfo caches the file's state, so it is refreshed after SaveAs before
                // anything reads Exists or Length.
                destImage.Refresh();

                image = destImage;
            }

            return image;
        }

        /// <summary>
        /// Do a manipulation effect on an image.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="effect"></param>
        /// <param name="manipulationParameters"></param>
        /// <param name="type"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public string ImageManipulation(string filename, string effect, string parameters, ImageStorageTypes type, User user, ImageScopes scope)
        {
            // Parameters arrive as comma-separated key=value pairs, for example
            // "X1=10,Y1=20,X2=110,Y2=70" or "Angle=90".
            HashtableString paramTable = HashtableString.Parse(parameters, "=", ",");
            //Get image data and sort out physical paths of the involved images.
            Canvas canvas = new Canvas();
            Graphic sourceImage = new Graphic();
            XRect rect = new XRect();
            Rectangle cropRectangle = Rectangle.Empty;
            FileInfo imageFile;
            imageFile = GetFile(filename, type, user);
            sourceImage.SetFile(imageFile.FullName);

            //Get logical path of final image
            FileInfo modifiedImage = this.GetTempFile(user, imageFile.FullName);

            // The effect name is upper-cased, so matching ignores case. Any other name draws
            // nothing onto the canvas before the mask and save steps.
            switch (effect.ToUpper())
            {
                case "FLIP":
                    canvas.DrawFile(imageFile.FullName, "scale=1,-1 pin=0,0");
                    break;
                case "MIRROR":
                    canvas.DrawFile(imageFile.FullName, "scale=-1,1 pin=0,0");
                    break;
                case "CROP":
                    // Each coordinate must be present and an integer, otherwise parsing throws
                    // before anything is saved.
                    int x1 = int.Parse(paramTable["X1"]);
                    int y1 = int.Parse(paramTable["Y1"]);
                    int x2 = int.Parse(paramTable["X2"]);
                    int y2 = int.Parse(paramTable["Y2"]);

                   // Starts from the first frame's rectangle and then overwrites its edges. X2 and
                   // Y2 are the right and bottom edges, not a width and height.
                   rect.String = sourceImage[1].Rectangle;
                    rect.Top = y1;
                    rect.Left = x1;
                    rect.Bottom = y2;
                    rect.Right = x2;
                    // Only marks that a crop happened, so the GIF step can restrict its search. If
                    // every coordinate is 0, it equals Rectangle.Empty and counts as no crop.
                    cropRectangle = new Rectangle(x1, y1, x2, y2);
                    // X1=10, Y1=20, X2=110, Y2=70 gives a 100×50 canvas. X2 must exceed X1 and Y2
                    // must exceed Y1 for the size to be positive.
                    canvas.Width = x2 - x1;
                    canvas.Height = y2 - y1;
                    // The negative offset moves the source so the crop's top-left corner lands at
                    // the canvas origin, here pos=-10,-20.
                    canvas.DrawFile(imageFile.FullName, "pos=-" + x1 + ",-" + y1 + " SrcRect=" + rect.String);
                    break;
                case "ROTATE":
                    int angle = int.Parse(paramTable["Angle"]);
                    // The sign is flipped before drawing, so Angle=90 is drawn as rotate=-90.
                    canvas.DrawFile(imageFile.FullName, "rotate=" + (angle * (-1)));
                    break;
            }

            //Apply image mask, if it's applicable
            ApplyImageMask(canvas, scope);

            //Create save parameters
            string saveParams = "Quality=100";
            if (sourceImage.Format.ToLower().Equals("gif") && modifiedImage.Extension != null && modifiedImage.Extension.ToLower().EndsWith("gif"))
            {
                // This using has no braces, so it covers only the following if statement. The
                // bitmap holds the source file open until it is disposed there. The as cast yields
                // null for images that are not bitmaps, and the null check skips them.
                using (Bitmap bitmap = System.Drawing.Image.FromFile(imageFile.FullName) as Bitmap)

                //Preserve transparent color.
                if (bitmap != null && GifUtil.IsImageTransparent(bitmap))
                {
                    Point transparentPoint = Point.Empty;
                    // When a crop was made, the transparent pixel is looked for only inside the
                    // crop area.
                    if (cropRectangle != Rectangle.Empty)
                        transparentPoint = GifUtil.GetFirstTransparentPoint(bitmap, cropRectangle);
                    else
                        transparentPoint = GifUtil.GetFirstTransparentPoint(bitmap);
                    
                    // Point.Empty doubles as "none found", so a transparent pixel at exactly 0,0
                    // is never passed to the save parameters.
                    if (transparentPoint != Point.Empty)
                        saveParams += " Transparent=" + transparentPoint.X + "," + transparentPoint.Y;
                }
            }
            //Save the converted image to the logical image folder.
            canvas.SaveAs(modifiedImage.FullName, saveParams);
            
            //DONE! Image was created.
            return modifiedImage.Name;
        }

        /// <summary>
        /// Draws onto the given canvas in place. It does nothing when there are no settings for the
        /// scope, the operation is None, or the mask path is null or missing on disk.
        /// </summary>
        private void ApplyImageMask(Canvas canvas, ImageScopes scope)
        {
            ImageMaskSettings imageMask = this.ImageMaskSettings.GetSettingsForScope(scope);

            // Check if image mask is enabled and an image exists
            if (!(imageMask == null || 
                  imageMask.ImageMaskOperation == ImageMaskOperations.None || 
                  imageMask.ImagePath == null || 
                  !File.Exists(imageMask.ImagePath)))
            {
                // Load the image mask image
                Canvas mask = new Canvas();
                mask.DrawFile(imageMask.ImagePath, "");

                // Use image as an alpha mask -> Custom color -> Fill image transparent areas with color
                if (imageMask.ImageMaskMode == ImageMaskModes.Alpha)
                {
                    // In alpha mode, a solid BackgroundColor fill the size of the mask takes the
                    // mask image as its alpha channel. The colour then shows only where the mask
                    // is opaque.
                    Canvas tempCanvas = new Canvas();
                    tempCanvas.PaintColor = imageMask.BackgroundColor;
                    tempCanvas.PenColor = imageMask.BackgroundColor;
                    tempCanvas.Width = mask.Width;
                    tempCanvas.Height = mask.Height;

                    tempCanvas.DrawShape("rect", "Rect=0,0," + tempCanvas.Width + "," + tempCanvas.Height);
                    tempCanvas.SetChannel("alpha", mask.Image);
                    // The original mask canvas is cleared before the variable is pointed at the
                    // coloured one.
                    mask.Clear();
                    mask = tempCanvas;

                }


                // Use a quarter of the image in each corner
                if (imageMask.ImageMaskOperation == ImageMaskOperations.Corners)
                {
                    // Splits the mask into quadrants around a point just past its middle. For a
                    // 100×80 mask, centerX is 51 and centerY is 41, and the top-left quarter is
                    // read from 0,0 to 51,41.
                    int centerX = mask.Width / 2 + 1;
                    int centerY = mask.Height / 2 + 1;
                    XRect destRect = new XRect();
                    XRect sourceRect = new XRect();
                    // The top left corner of the main image
                    destRect.Rectangle = new Rectangle(0, 0, mask.Width, mask.Height);
                    sourceRect.Rectangle = new Rectangle(0, 0, centerX, centerY);

                    canvas.DrawCanvas(mask.Image, "Mode=transparent Rect=" + destRect.String + " SrcRect=" + sourceRect.String);

                    // The top right corner of the main image
                    destRect.Rectangle = new Rectangle(canvas.Width - destRect.Width, 0, mask.Width, mask.Height);
                    sourceRect.Rectangle = new Rectangle(centerX, 0, mask.Width, centerY);
                    canvas.DrawCanvas(mask.Image, "Mode=transparent Rect=" + destRect.String + " SrcRect=" + sourceRect.String);

                    // The bottom left corner of the main image
                    destRect.Rectangle = new Rectangle(0, canvas.Height - destRect.Height, mask.Width, mask.Height);
                    sourceRect.Rectangle = new Rectangle(0, centerY, centerX, mask.Height);
                    canvas.DrawCanvas(mask.Image, "Mode=transparent Rect=" + destRect.String + " SrcRect=" + sourceRect.String);

                    // The bottom right corner of the main image
                    destRect.Rectangle = new Rectangle(canvas.Width - destRect.Width, canvas.Height - destRect.Height, mask.Width, mask.Height);
                    sourceRect.Rectangle = new Rectangle(centerX, centerY, mask.Width, mask.Height);
                    canvas.DrawCanvas(mask.Image, "Mode=transparent Rect=" + destRect.String + " SrcRect=" + sourceRect.String);
                }
                else
                {
                    // Draw the whole image
                    canvas.DrawCanvas(mask.Image, "Mode=transparent");
                }
            }
        }

        /// <summary>
        /// Parses a string representation of conversion parameters to a ConversionFormat object.
        /// </summary>
        /// <param name="parameters">The string to parse. E.g. Format=JPG,Width=800,Height=800,dpi=72,keepAspectRatio=true.</param>
        /// <returns>A ConversionFormat object.</returns>
        public ConversionFormat ParseConversionFormat(string parameters)
        {
            HashtableString paramTable = HashtableString.Parse(parameters, "=", ",");
            ConversionFormat format = new ConversionFormat(0,
                                                                    null,
                                                                    ConversionFormatTypeFactory.GetConversionFormatType(paramTable["Format"]),
            int.Parse(paramTable["Height"]),
            int.Parse(paramTable["Width"]), 
            int.Parse(paramTable["dpi"]),
            bool.Parse(paramTable["keepAspectRatio", "true"]), false, true);

            //Does an image format exist with the same values?
            format = GetMatchingSystemConversionFormat(format);

            // Returns a stored system format with the same values when one exists, otherwise the
            // parsed one.
            return format;
        }

        /// <summary>
        /// Copies a file to the temp folder.
        /// </summary>
        /// <param name="originalFile">The source.</param>
        /// <param name="user">The user copying the file.</param>
        /// <param name="scope">The scope enum which tells what type of scope the current operation is in. (Used by imagemask to determine which image to use.)</param>
        /// <returns>FileInfo object relating to the copy operation.</returns>
        public FileInfo CopyToTemp(FileInfo originalFile, string username, ImageScopes scope)
        {
            // A missing source throws ArgumentException instead of producing an empty copy.
            if (!originalFile.Exists) throw new ArgumentException("File " + originalFile.FullName + " doesn't exists");

            FileInfo fileToCopyTo = this.GetTempFile(username, originalFile.FullName);
            ImageMaskSettings imageMask = DataFactory.Instance.ImageMaskSettings.GetSettingsForScope(scope);
                
            // Check if image mask is enabled and an image exists
            if ((imageMask != null && 
                 imageMask.ImageMaskOperation != ImageMaskOperations.None && 
                 imageMask.ImagePath != null && 
                 File.Exists(imageMask.ImagePath)))
            {
                Canvas image = new Canvas();
                image.DrawFile(originalFile.FullName, "");
                ApplyImageMask(image, scope);
                image.SaveAs(fileToCopyTo.FullName, "");
            }
            else
                originalFile.CopyTo(fileToCopyTo.FullName, true);

            return fileToCopyTo;
        }

        /// <summary>
        /// Return the IPTC data for a image
        /// </summary>
        /// <param name="filename">The filename of the image.</param>
        /// <param name="type">Specifies what type of file it is.</param>
        /// <param name="user">The issuer requesting the data.</param>
        /// <returns>A dictionary containing the iptc tags and values.</returns>
        public XMLSerializableDictionary GetImageIPTCData(string filename, ImageStorageTypes type, User user)
        {
            XMLSerializableDictionary dictionary = new XMLSerializableDictionary();
            Graphic sourceImage = new Graphic();
            // Set ahead of SetFile so the read includes the IPTC block.
            sourceImage.ReadIPTC = true;

            FileInfo file = GetFile(filename, type, user);
            sourceImage.SetFile(file.FullName);

            foreach (Graphic.IPTCItem item in sourceImage.IPTC)
            {
                string iptcKey = item.Name.Trim();
                string iptcValue = item.Text.Trim();

                //Repeated keys get their values appended
                if (dictionary[iptcKey] == null)
                {
                    dictionary.Add(item.Name.Trim(), item.Text.Trim());
                }
                else
                {
                    dictionary[iptcKey] += ";" + iptcValue;
                }
            }
            return dictionary;
        }


        /// <summary>
        /// Reduces an image palette.
        /// </summary>
        /// <param name="filename">The filename of the image to reduce colors in.</param>
        /// <param name="palette">A string reperesentation of Palette enum. Possible values are WINDOWS_GRAY (16 Windows gray scale colors), WINDOWS_PAL (16 Windows palette colors), SHADES (Create shades of colors from 2 to 256 as specified by PaletteColors), COLORS_216 (The Web safe palette) and ADAPTIVE (Choose the closest representative colors in the image).</param>
        /// <param name="numberOfColors">How many colors to keep from the original image.</param>
        /// <param name="type">The requested storage type of the source image.</param>
        /// <param name="user">The issuer of the request.</param>
        /// <returns>The name of the converted image.</returns>
        public string ReduceImageColors(string filename, string palette, int numberOfColors, ImageStorageTypes type, User user)
        {
            //Get the relevant paths
            FileInfo imageFile = GetFile(filename, type, user);
            FileInfo tempImage = GetTempFile(user, imageFile.FullName);

            Canvas canvas = new Canvas();

            canvas.DrawFile(imageFile.FullName, "");
            canvas.ReduceColors(palette, numberOfColors, true);
            canvas.SaveAs(tempImage.FullName, "");

            return tempImage.Name;
        }

        /// <summary>
        /// Copies an image to the edited store.
        /// </summary>
        /// <param name="filename">The file to copy.</param>
        /// <param name="user">The issuer of the request.</param>
        /// <returns>The name of the newly created file.</returns>
        public string CopyToEditedImageStore(string filename, User user)
        {
            FileInfo imageFile = GetFile(filename, ImageStorageTypes.Temporary, user);

            // The new name keeps the source's extension.
            FileInfo file = IOUtil.GetNewUniqueFileInfo(EditedImageFolder, 20, imageFile.Extension);

            // The edited image folder may not exist yet, so it is created before copying.
            if(!file.Directory.Exists)
                file.Directory.Create();

            imageFile.CopyTo(file.FullName, true);
            return file.Name;


        }
        /// <summary>
        /// Get the format info of a image
        /// </summary>
        /// <param name="filename">Filename of the image</param>
        /// <returns></returns>
        public string GetImageGlueFormat(string filename)
        {
            string formatInfo = null;

            if (System.IO.File.Exists(filename))
            {
                Graphic image = new Graphic();

                image.SetFile(filename);
                formatInfo = image.Format;
                image.Dispose();

                // A blank format string is reported as null, the same as a missing file.
                if (formatInfo != null && formatInfo.Trim().Length == 0)
                    formatInfo = null;
            }

            return formatInfo;
        }


        /// <summary>
        /// Update a web setting.
        /// </summary>
        /// <param name="id">Setting id.</param>
        /// <param name="settingValue">The new setting value.</param>
        public bool UpdateWebSetting(int id, string settingValue)
        {
            return ConfigReader.UpdateDatabaseSetting(id, settingValue);
        }

        /// <summary>
        /// Add IPTC data to a specified image.
        /// </summary>
        /// <param name="imageId">Id of image to append data to.</param>
        /// <param name="iptcData">The XMLSerializableDictionary containing IPTC data.</param>
        public void AddIptcDataToImage(int imageId, XMLSerializableDictionary iptcData)
        {
            // A non-positive id or null data returns without touching the database.
            if (imageId <= 0 || iptcData == null) return;

            SqlConnection conn = ImageVaultConnection;

            try
            {
                SqlCommand command = conn.CreateCommand();
       
                conn.Open();
         
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "spClearImageIptcData";
                // Existing IPTC rows are removed first, so the dictionary replaces the image's
                // data rather than merging with it.
                command.Parameters.Add("@DataObject_id", imageId);

                command.ExecuteNonQuery();

                command.CommandText = "spAddIptcDataToImage";

                for (int i = 0; i < iptcData.Count; i++)
                {
                    XMLSerializableDictionaryItem item = iptcData[i];

                    // The same command is reused, so its parameters are cleared each time. Without
                    // this, @DataObject_id from the clear call would be added twice.
                    command.Parameters.Clear();
                    command.Parameters.Add("@DataObject_id", imageId);
                    command.Parameters.Add("@IptcKey", item.Key);
                    command.Parameters.Add("@IptcValue", item.Value);

                    command.ExecuteNonQuery();
                }

                // Reached only after every insert has succeeded. An exception skips this reset.
                IptcKeys = null;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // The method name goes into the message and the original exception is kept as the
                // inner exception. The same pattern is used in the methods below.
                throw new ApplicationException("Exception in DataFactory.AddIptcDataToImage: " + message, ex);
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Gets the IPTC data connected to the specified image.
        /// </summary>
        /// <param name="image">The image to get data for.</param>
        public void GetIptcData(DataObject image)
        {
            // Rows are appended to the image's existing list, which is not cleared first, so
            // calling this twice duplicates entries.
            IptcValueList valueList = image.IptcData;

            string sql = "select IS_IptcValues.IptcKey_id as " +
                         "IptcKey_id, Name, IptcValue " +
                         "from IS_IptcValues inner join IS_IPTCKeys " +
                         "on IS_IptcValues.IptcKey_id = IS_IPTCKeys.IptcKey_id " +
                         "where DataObject_id = @DataObject_id";
            SqlConnection conn = ImageVaultConnection;
            SqlCommand command = conn.CreateCommand();
            command.CommandText = sql;
            command.Parameters.Add("@DataObject_id", image.Id);

            SqlUtil sqlUtil = null;

            try
            {
                conn.Open();
                sqlUtil = new SqlUtil(command.ExecuteReader());

                while (sqlUtil.Read())
                {
                    valueList.Add(new IptcValue(sqlUtil.GetInt32("IptcKey_id"),
                                                sqlUtil.GetString("Name"),
                                                sqlUtil.GetString("IptcValue")));
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.GetIptcData: " + message, ex);
            }
            finally
            {
                // The reader is closed before the connection, and only if it was created.
                if (sqlUtil != null)
                    sqlUtil.Close();
                conn.Close();
            }
        }

        /// <summary>
        /// Gets a list off all possible IPTC keys.
        /// </summary>
        /// <param name="keys">The list to append keys to.</param>
        public void GetIptcKeys(IptcKeyList keys)
        {
            // Keys are appended in name order to the caller's list.
            string sql = "select IptcKey_id, Name from IS_IptcKeys order by Name";
            SqlConnection conn = ImageVaultConnection;
            SqlUtil sqlUtil = null;

            try
            {
                conn.Open();
                sqlUtil = new SqlUtil(sql, conn, true);

                while (sqlUtil.Read())
                {
                    keys.Add(new IptcKey(sqlUtil.GetInt32("IptcKey_id"), sqlUtil.GetString("Name")));
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.GetIptcKeys: " + message, ex);
            }
            finally
            {
                if (sqlUtil != null)
                    sqlUtil.Close();

                conn.Close();
            }
        }


        /// <summary>
        /// Populate a DataObject history list
        /// </summary>
        /// <param name="obj">The DataObject to fill in.</param>
        /// <param name="historyList">A list to fill in.</param>
        /// <returns></returns>
        public bool PopulateDataObjectHistory(DataObject obj, DataObjectHistoryList historyList)
        {
            bool returnValue = false;
            string sql = "select DataObjectHistory_id, Filename, DateChanged, OriginalFilename from IS_DataObjectHistories where DataObject_id = @DataObject_id";
            SqlConnection conn = ImageVaultConnection;
            SqlCommand command = conn.CreateCommand();
            command.CommandText = sql;
            command.Parameters.Add("@DataObject_id", obj.Id);
            SqlUtil sqlUtil = null;

            try
            {
                conn.Open();
                sqlUtil = new SqlUtil(command.ExecuteReader());

                while (sqlUtil.Read())
                {
                    historyList.Add(new DataObjectHistory(sqlUtil.GetInt32("DataObjectHistory_id"),
                                                          obj.Id,
                                                          sqlUtil.GetString("Filename"),
                                                          sqlUtil.GetString("OriginalFilename"),
                                                          sqlUtil.GetNullableDateTime("DateChanged"),
                                                          GetHistoryFormatInformation(obj.Id, sqlUtil.GetString("Filename"))));
                }
                // Any failure throws, so this method returns true or throws and never returns
                // false.
                returnValue = true;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.PopulateDataObjectHistory: " + message, ex);
            }
            finally
            {
                if (sqlUtil != null)
                    sqlUtil.Close();
                conn.Close();

            }
            return returnValue;
        }

        /// <summary>
        /// Changes the original version of the image. This actually just creates a new version of the image in the history store.
        /// </summary>
        /// <param name="dataObject">The dataobject whichs image file should be updated.</param>
        /// <param name="newFilename">The path to the new image file. This filename can be retrieved by calling GetPhysicalFilename.</param>
        /// <param name="newOriginalFilename">The new name of the file.</param>
        /// <param name="user">The user doing the original change.</param>
        /// <returns>True if original was changed; False if not.</returns>
        public bool ChangeOriginal(DataObject dataObject, string newFilename, string newOriginalFilename, User user)
        {
            FileInfo newFile = GetFile(newFilename, ImageStorageTypes.Temporary, user);

            //Check if file exists
            if (!newFile.Exists) return false;
            // Format information is read from the temporary file before it is copied into the
            // image store.
            DataObjectFormatInformation formatInfo = GetImageInformation(newFile);

            //Get the file extension of the new file to use in the new filename...
            string extension = newFile.Extension;

            //Get a new unique filename for the new orignal
            FileInfo addNewOriginalFile = IOUtil.GetNewUniqueFileInfo(ImageFolder, 20, extension);
            // The file is copied into the image store before the database is updated. A failure in
            // spChangeOriginal leaves the copy in place.
            newFile.CopyTo(addNewOriginalFile.FullName, true);

            //Prepare database connection
            SqlConnection conn = ImageVaultConnection;

            SqlCommand setOriginalCommand = new SqlCommand();
            setOriginalCommand.Connection = conn;
            setOriginalCommand.CommandText = "spChangeOriginal";
            setOriginalCommand.CommandType = CommandType.StoredProcedure;

            setOriginalCommand.Parameters.Add("@dataObject_id", dataObject.Id);
            setOriginalCommand.Parameters.Add("@newFilename", addNewOriginalFile.Name);
            setOriginalCommand.Parameters.Add("@newOriginalFilename", newOriginalFilename);

            try
            {
                conn.Open();
                setOriginalCommand.ExecuteNonQuery();
                // The id is set before storing so the format information is linked to this object.
                // It uses the same open connection.
                formatInfo.DataObjectID = dataObject.Id;
                StoreFormatInformation(conn, formatInfo);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.ChangeOriginal: " + message, ex);
            }
            finally
            {
                setOriginalCommand.Dispose();
                conn.Close();
            }

            //Delete all old converted files
            DeleteConvertedDataObject(dataObject.Id, -1);
            // Reset history
            dataObject.FormatInfo = formatInfo;
            // Cleared so the history no longer reflects the replaced original.
            dataObject.History = null;
            return true;
        }

        /// <summary>
        /// Sets a historyitem as the current published item.
        /// </summary>
        /// <param name="obj">The DataObject to update.</param>
        /// <param name="historyID">The history item to publish.</param>
        public bool PublishHistory(DataObject obj, int historyID)
        {
            bool returnValue = false;

            SqlConnection conn = ImageVaultConnection;
            SqlCommand cmnd = new SqlCommand("spPublishDataObjectHistory", conn);
            cmnd.CommandType = CommandType.StoredProcedure;
            cmnd.Parameters.Add("@dataObjectHistory_id", historyID);
            cmnd.Parameters.Add("@dataObject_id", obj.Id);

            try
            {
                conn.Open();
                cmnd.ExecuteNonQuery();
                // Runs while the connection is still open. A failure here is wrapped like a
                // database error, and the method then throws rather than returning false.
                DeleteConvertedDataObject(obj.Id, -1);
                returnValue = true;
                obj.History = null;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.PublishHistory: " + message, ex);
            }
            finally
            {
                cmnd.Dispose();
                conn.Close();
            }

            return returnValue;
        }

        /// <summary>
        /// Delete an item in a DataObject history list
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="historyID"></param>
        /// <returns></returns>
        public bool DeleteHistoryItem(DataObject obj, int historyID)
        {
            bool returnValue = false;
            DataObjectHistory historyItem = obj.History.GetByHistoryId(historyID);

            // An unknown history id returns false without touching the database.
            if (historyItem == null) return returnValue;

            SqlConnection conn = ImageVaultConnection;
            SqlCommand cmnd = new SqlCommand("spDeleteDataObjectHistoryItem", conn);
            cmnd.CommandType = CommandType.StoredProcedure;
            cmnd.Parameters.Add("@dataObjectHistory_id", historyID);
            cmnd.Parameters.Add("@dataObject_id", obj.Id);

            try
            {
                conn.Open();
                cmnd.ExecuteNonQuery();
                DeleteConvertedDataObject(obj.Id, -1);
                // The history file is deleted only after the database row has been removed.
                DeleteDataObjectHistoryFile(historyItem);
                obj.History = null;
                returnValue = true;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ApplicationException("Exception in DataFactory.PublishHistory: " + message, ex);
            }
            finally
            {
                cmnd.Dispose();
                conn.Close();
            }
            return returnValue;
        }

        /// <summary>
        /// Get a list of all supported image formats for this installation.
        /// </summary>
        /// <returns>A StringList containing the format names.</returns>
        public StringList GetSupportedImageFormats()
        {
            StringList formats = new StringList();
            // The reader is closed only when the loop completes without an exception.
            SqlUtil sqlUtil = new SqlUtil("SELECT ImageFormat FROM IS_ImageFormats", ImageVaultConnection, true);

            while(sqlUtil.Read())
            {
                formats.Add(sqlUtil.GetString("ImageFormat"));
            }
            sqlUtil.Close();
            return formats;
        }
    }
}
