/*
 * Brings the converted images on disk in line with the conversion formats selected for each album.
 * Execute loads every converted-object record once into a static dictionary, walks the root
 * album's index, applies each album's selection to a shared format list, and passes the album to
 * ConvertImagesInAlbum. It then processes the upload area as a pseudo-album with id -1.
 * ConvertImagesInAlbum reads that dictionary, so it works only while Execute has it filled;
 * Execute clears it at the end. Per-image failures are collected into the returned message instead
 * of stopping the job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using log4net;
using Se.AlteTec;

namespace ImageStoreNET.Scheduler
{
    public class ConversionJobBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConversionJobBase));
        /// <summary>
        /// Caches all rows in DataFactory.Instance.GetConvertedDataObjects() to speed up access to it afterwards.
        /// Else each single conv.format/data object combination would need their own query to the db.
        /// </summary>
        private static Dictionary<ConvertedDataObjectKey, ConvertedDataObject> _convertedDataObjectCache;

        /// <summary>
        /// Usually invoked from ASMX or similar
        /// </summary>
        public static string Main()
        {
            return Execute();
        }

        public static string Execute()
        {
            // The stopwatch is started and read only when debug logging is on.
            var stopWatch = new Stopwatch();
            if (Log.IsDebugEnabled) stopWatch.Start();

            string msg = "ConversionJob finished OK";
            if (Log.IsDebugEnabled) Log.Debug("ConversionJob started");

            // Create a cache.
            _convertedDataObjectCache = new Dictionary<ConvertedDataObjectKey, ConvertedDataObject>();
            // Dictionary.Add throws on a duplicate key, and nothing in Execute catches it.
            IList<ConvertedDataObject> convertedDataObjects = DataFactory.Instance.GetConvertedDataObjects(0, 0);
            foreach (var cdo in convertedDataObjects)
            {
                _convertedDataObjectCache.Add( new ConvertedDataObjectKey(cdo), cdo);
            }

            // The user formats are cloned once, and this copy is passed to
            // PopulateConversionFormatsWithAlbumSelection for each album in turn. Whatever that
            // call sets is what the following album conversion sees.
            ConversionFormatList allConversionFormats
                = DataFactory.Instance.AllConversionFormats.UserFormats.Clone() as ConversionFormatList;
            if (Log.IsDebugEnabled && allConversionFormats != null)
                Log.Debug(allConversionFormats.Count + " convertion formats found");
            var errors = new StringList();
            // A null enumerator skips the loop; index entries that are not Album instances are
            // ignored.
            for (IDictionaryEnumerator e = DataFactory.Instance.RootAlbum.GetIndexEnumerator(); e != null && e.MoveNext(); )
            {
                Album album = e.Value as Album;
                if (album == null)
                    continue;
                // Get recipe for album
                DataFactory.Instance.PopulateConversionFormatsWithAlbumSelection(allConversionFormats, album.Id);
                if (Log.IsDebugEnabled) Log.Debug("Converting images in album " + album.Name + " (" + album.Id + ")");
                ConvertImagesInAlbum(album, allConversionFormats, errors);
                if (Log.IsDebugEnabled) Log.Debug("Done converting images in album " + album.Name + " (" + album.Id + ")");
            }

            // Empty conversion format list
            var uploadAlbumFormats = new ConversionFormatList();

            // Create fake album for the upload album
            var uplaodAlbum = new Album("upload", -1);
            if (Log.IsDebugEnabled) Log.Debug("Converting images in Uploaded Files");
            // With an empty format list, the upload pseudo-album gets only the three thumbnail
            // formats added inside ConvertImagesInAlbum.
            ConvertImagesInAlbum(uplaodAlbum, uploadAlbumFormats, errors);
            if (Log.IsDebugEnabled) Log.Debug("Done converting images in Uploaded Files");


            // Clearing the field releases the loaded records; ConvertImagesInAlbum would fail on
            // the null dictionary after this point.
            _convertedDataObjectCache = null;
            // Each collected error becomes its own <br>-separated line after the heading.
            if (errors.Count > 0)
            {
                msg = "ConversionJob finished with errors:";
                for (int i = 0; i < errors.Count; i++)
                {
                    msg += "<br>" + errors[i];
                }
            }
            if (Log.IsDebugEnabled)
            {
                stopWatch.Stop();
                Log.Debug("Job executed in " + (stopWatch.ElapsedMilliseconds) + " ms. msg = " + msg);
            }
            return msg;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")] // We really want to catch & log any error.
        private static void ConvertImagesInAlbum(Album album, ConversionFormatList allConversionFormats, StringList errors)
        {
            // Fetches the album's objects with the NotArchived option and as the system user.
            DataObjectList dataObjects = DataFactory.Instance.GetImages(album.Id,
                ArchiveSearchOptions.NotArchived, DataFactory.Instance.SystemUser, false); // true for convert all
            if (Log.IsDebugEnabled)
                Log.Debug(dataObjects.Count + " images found in album");
            if (dataObjects.Count > 0)
            {
                // Calc data objects -> all conversion formats recipe
                var conversionFormats = allConversionFormats.Clone() as ConversionFormatList;
                // The list is cloned per album so that adding the thumbnail formats below leaves
                // the list shared across albums unchanged.
                if (conversionFormats == null)
                {
                    throw new ApplicationException("Couldn't clone allConversionFormats.");
                }

                ConversionFormatList thumbConversionFormats = new ConversionFormatList
                                                                  {
                                                                      DataFactory.Instance.IconThumbnailFormat.Clone(),
                                                                      DataFactory.Instance.SmallThumbnailFormat.Clone(),
                                                                      DataFactory.Instance.BigThumbnailFormat.Clone()
                                                                  };
                // Thumbnail formats are forced to selected, so they are produced for every image
                // regardless of the album's selection.
                foreach (ConversionFormat thumbFormat in thumbConversionFormats)
                {
                    thumbFormat.Selected = true;
                }
                foreach (ConversionFormat thumbFormat in thumbConversionFormats)
                {
                    // A thumbnail format is skipped when the list already Contains it.
                    if (!conversionFormats.Contains(thumbFormat)) conversionFormats.Add(thumbFormat);
                }

                // Formats form the outer loop and images the inner one, so each pair is visited
                // once; objects that are not images are skipped.
                foreach (ConversionFormat conversionFormat in conversionFormats)
                {
                    foreach (DataObject dataObject in dataObjects)
                    {
                        if (dataObject.IsImage)
                        {
                            try
                            {
                                var cdok = new ConvertedDataObjectKey(dataObject.Id, conversionFormat.ConversionFormatId);
                                ConvertedDataObject convertedDataObject = null;
                                // Looked up in the dictionary filled by Execute instead of
                                // querying the database for each pair.
                                if (_convertedDataObjectCache.ContainsKey(cdok))
                                {
                                    convertedDataObject = _convertedDataObjectCache[cdok];
                                }
                                // For a selected format, conversion is skipped only when a record
                                // exists, is not Changed, and its file exists under
                                // ConversionFormatImageFolder/formatId/path. Every other case
                                // converts again.
                                if (conversionFormat.Selected)
                                {
                                    // check if already converted.
                                    if(convertedDataObject != null && !convertedDataObject.Changed)
                                    {
                                        // Check also that the file really exists in the file system.
                                        var filename = DataFactory.Instance.ConversionFormatImageFolder.FullName + "/" +
                                                       conversionFormat.ConversionFormatId + "/" + convertedDataObject.Path;
                                        if (File.Exists(filename))
                                        {
                                            if (Log.IsDebugEnabled)
                                                Log.Debug("Object found in cache:  DataObjectId=" + convertedDataObject.DataObjectId + " ConversionFormatId=" + convertedDataObject.ConversionFormatId);
                                            continue;
                                        }
                                    }
                                    ImageUtil.ConvertDataObject(conversionFormat, new DataObjectWrapper(dataObject));
                                }
                                else
                                {
                                    // For an unselected format, the converted output is removed
                                    // only when a record exists and its file is still on disk.
                                    if (convertedDataObject == null)
                                    {
                                        // This is actually right, if DataObject is not in database
                                        continue;
                                    }

                                    // Check if file exists in Storage.
                                    var filename = DataFactory.Instance.ConversionFormatImageFolder.FullName + "/" +
                                                   conversionFormat.ConversionFormatId + "/" + convertedDataObject.Path;
                                    if (!File.Exists(filename))
                                    {
                                        continue;
                                    }
                                    if (Log.IsDebugEnabled)
                                        Log.Debug("Removing converted file DataObjectId=" + dataObject.Id + " ConversionFormatId=" + conversionFormat.ConversionFormatId);
                                    ImageUtil.RemoveConvertedDataObject(conversionFormat.ConversionFormatId, dataObject.Id);
                                }
                            }
                            catch (Exception exception)
                            {
                                // Only the message is kept, and the loop moves on to the next
                                // pair.
                                errors.Add(exception.Message);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compare on DataObjectId, ConversionFormatId
    /// </summary>
    public class ConvertedDataObjectKeyComparer : IEqualityComparer<ConvertedDataObject>
    {
        /// <summary>
        /// Two nulls count as equal and a single null as unequal; otherwise both ids must match.
        /// </summary>
        public bool Equals(ConvertedDataObject x, ConvertedDataObject y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;

            return x.DataObjectId == y.DataObjectId && x.ConversionFormatId == y.ConversionFormatId;
        }

        public int GetHashCode(ConvertedDataObject obj)
        {
            // Multiplication binds before XOR: ids 2 and 5 give (2*397)^5 = 794^5 = 799. Objects
            // equal under Equals always get the same hash.
            return obj.DataObjectId * 397 ^ obj.ConversionFormatId;
        }
    }
}
