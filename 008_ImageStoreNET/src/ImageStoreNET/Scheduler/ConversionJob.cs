using System;
using System.IO;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using EPiServer.PlugIn;
using log4net;
using System.Diagnostics;


namespace ImageStoreNET.Scheduler
{
    [ScheduledPlugIn(DisplayName = "ImageVault_ConversionJob", Description = "Converts images to selected formats", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_ConversionJob")]
    public class ConversionJob
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ConversionJob));
        #region public methods
        /// <summary>
        /// Shared by all calls. It is filled at the start of Execute, read by ConvertImagesInAlbum
        /// and set back to null at the end.
        /// </summary>
        static ConvertedDataObjectList convertedDataObjectCache = null;

        public ConversionJob()
        {
        }

        /// <summary>
        /// Main method used by the EPi-sheduler to execute the job synchronously.
        /// </summary>
        /// <remarks>
        ///		<para>This method must be static and have no parameters since it is used by the EPi-scheduler to execute this job.</para>
        /// </remarks>
        public static string Main()
        {
            return Execute();
        }

        /// <summary>
        /// Converts the images in all albums and the uploaded files.
        /// </summary>
        /// <remarks>
        ///		<para>The steps needed by this job when executing this method is:</para>
        ///     <list type="number">
        ///     <item>convert all files that is approved by the system and is not converted before.</item>
        ///     <item>Remove any converted images with a conversionprofile that is no longer selected for a file.</item>
        ///		</list>
        ///		</remarks>
        /// <returns>A messageprompt which is used by the EPi-scheduler to show the result of the job.</returns>
        public static string Execute()
        {
            
            // Timing runs only when debug logging is on, and the elapsed time is read under the
            // same check.
            Stopwatch sw = new Stopwatch();
            if (_log.IsDebugEnabled)
            {
                sw.Start();
            }
            string msg = "ConversionJob finished OK";
            if (_log.IsDebugEnabled) _log.Debug("ConversionJob started");
            // Loaded once per run, so each format and image pair is then found in memory with
            // GetHashedConvertedObject.
            convertedDataObjectCache = new ConvertedDataObjectList(true);
            DataFactory.Instance.GetConvertedDataObjects(0, 0, convertedDataObjectCache);
            // Cloned so the per-album selection written by
            // PopulateConversionFormatsWithAlbumSelection does not alter the shared UserFormats.
            // The same copy is repopulated before each album.
            ConversionFormatList formats = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
            if (_log.IsDebugEnabled && (null != formats)) _log.Debug(formats.Count + " convertion formats found");

            StringList errors = new StringList();

            // make the conversions for the each album
            System.Collections.IDictionaryEnumerator albumEnumerator = DataFactory.Instance.RootAlbum.GetIndexEnumerator();
            Album album, uploadedFilesAlbum;
            if (albumEnumerator != null)
            {
                while (albumEnumerator.MoveNext())
                {
                    album = albumEnumerator.Value as Album;
                    DataFactory.Instance.PopulateConversionFormatsWithAlbumSelection(formats, album.Id);
                    if (_log.IsDebugEnabled) _log.Debug("Converting images in album " + album.Name + " (" + album.Id + ")");
                    ConvertImagesInAlbum(album, formats, errors);
                    if (_log.IsDebugEnabled) _log.Debug("Done converting images in album " + album.Name + " (" + album.Id + ")");
                }
            }
            
            // make the conversions for the uploaded files.
            uploadedFilesAlbum = new Album("upload", -1);
            if (_log.IsDebugEnabled) _log.Debug("Converting images in Uploaded Files");
            // The upload album is built here rather than taken from RootAlbum. It gets an empty
            // format list, so only the three thumbnail formats are produced for it.
            ConvertImagesInAlbum(uploadedFilesAlbum, new ConversionFormatList(), errors);
            if (_log.IsDebugEnabled) _log.Debug("Done converting images in Uploaded Files");
            convertedDataObjectCache = null;

            // Errors from all albums and the upload album are appended after the heading, one per
            // <br>.
            if (0 < errors.Count)
            {
                msg = "ConversionJob finished with errors:";
                for (int i = 0; i < errors.Count; i++)
                {
                    msg = msg + "<br>" + errors[i];
                }
            }
            if (_log.IsDebugEnabled)
            {
                sw.Stop();
                _log.Debug( String.Concat("Job executed in ",sw.ElapsedMilliseconds," ms. msg = ",msg));
            }

            return msg;
        }
        #endregion

        #region private methods
        private static void ConvertImagesInAlbum(Album album, ConversionFormatList allConversionFormats, StringList errors)
        {
            DataObjectList dataObjects = DataFactory.Instance.GetImages(album.Id, ArchiveSearchOptions.NotArchived, DataFactory.Instance.SystemUser, false);
            if (_log.IsDebugEnabled) _log.Debug(dataObjects.Count + " images found in album");

            if (dataObjects.Count > 0)
            {
                // clone the conversionFormats list since we don't want to update the global collection
                ConversionFormatList allConversionFormatsForThisAlbum = allConversionFormats.Clone() as ConversionFormatList;
                
                // make a special list for the thumbnail formats since they need to be selected.
                ConversionFormatList thumbFormats = new ConversionFormatList();
                // Cloned so that forcing Selected below leaves the shared thumbnail formats
                // unchanged.
                thumbFormats.Add(DataFactory.Instance.IconThumbnailFormat.Clone() as ConversionFormat);
                thumbFormats.Add(DataFactory.Instance.SmallThumbnailFormat.Clone() as ConversionFormat);
                thumbFormats.Add(DataFactory.Instance.BigThumbnailFormat.Clone() as ConversionFormat);
                foreach (ConversionFormat f in thumbFormats)
                {
                    f.Selected = true;
                }

                // only add the thumbnail formats if it's not already in the list of all formats
                foreach (ConversionFormat format in thumbFormats)
                {
                    // If an equal format is already in the album list, that entry and its own
                    // Selected flag are used instead of the forced thumbnail copy.
                    if (!allConversionFormatsForThisAlbum.Contains(format))
                    {
                        allConversionFormatsForThisAlbum.Add(format);
                    }
                }

                ConvertedDataObject convertedImage;
                // Formats form the outer loop, so every image is visited once per format.
                foreach (ConversionFormat conversionFormat in allConversionFormatsForThisAlbum)
                {
                    foreach (DataObject dataObject in dataObjects)
                    {
                        // Objects that are not images are skipped for every format.
                        if (!dataObject.IsImage)
                            continue;

                        try
                        {
                            // Null when this image has never been converted to this format.
                            convertedImage = convertedDataObjectCache.GetHashedConvertedObject(conversionFormat.ConversionFormatId, dataObject.Id);
                            // if the image is marked as, or in the selection, we should convert
                            if (conversionFormat.Selected)
                            {
                                // if not changed, skip it
                                if (null != convertedImage && !convertedImage.Changed)
                                {
                                    // The conversion is skipped only when the record exists, is
                                    // not marked Changed and its file is still on disk under the
                                    // folder named by the format id. Otherwise the image is
                                    // converted again.
                                    if (File.Exists(Path.Combine(Path.Combine(DataFactory.Instance.ConversionFormatImageFolder.FullName, conversionFormat.ConversionFormatId.ToString()), convertedImage.Path)))
                                    {
                                        if (_log.IsDebugEnabled) _log.Debug("Object found in cache:  DataObjectId=" + convertedImage.DataObjectId + " ConversionFormatId=" + convertedImage.ConversionFormatId);
                                        continue;
                                    }
                                }
                                ImageUtil.ConvertDataObject(conversionFormat, new DataObjectWrapper(dataObject));
                            }
                            // if we can't find a converted version or it's not selected we shouldn't have it
                            else if (!conversionFormat.Selected)
                            {
                                if (null != convertedImage)
                                {
                                    // When the file is already gone, nothing is removed and the
                                    // record is left as it is.
                                    if (!File.Exists(Path.Combine(Path.Combine(DataFactory.Instance.ConversionFormatImageFolder.FullName, conversionFormat.ConversionFormatId.ToString()), convertedImage.Path)))
                                        continue;
                                    if (_log.IsDebugEnabled) _log.Debug("Removing converted file DataObjectId=" + dataObject.Id + " ConversionFormatId=" + conversionFormat.ConversionFormatId);
                                    ImageUtil.RemoveConvertedDataObject(conversionFormat.ConversionFormatId, dataObject.Id);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the message is kept; it ends up in the job result. The loop
                            // goes on with the next image, so one failure does not stop the album.
                            errors.Add(ex.Message);
                            continue;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
