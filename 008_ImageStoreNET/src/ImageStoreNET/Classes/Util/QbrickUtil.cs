using System;
using System.Linq;
using System.Web.UI;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Classes.Util
{
    /// <summary>
    /// Utility class to help handling Qbrick objects
    /// </summary>
    public class QbrickUtil
    {
        /// <summary>
        /// Type id for Qbricks
        /// </summary>
        internal const int TYPE_QBRICK_MEDIA = 4;

        /// <summary>
        /// Checks whether the supplied DataObject is an Image or a custom 3rd party Qbrick type
        /// </summary>
        /// <param name="dObj">Object to check</param>
        /// <returns>False if dObj is null, otherwise it returns true if the object is of type TYPE_QBRICK_MEDIA, otherwise false</returns>
        public static bool IsMediaFile(DataObject dObj)
        {
            // Check so the input is valid
            if (dObj == null || dObj.TypeId != TYPE_QBRICK_MEDIA)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Tehcnical id for the 3rd party Qbrick service that this Qbrick points to
        /// </summary>
        /// <param name="dObj">The Qbrick to get the identifier from</param>
        /// <returns>The technical identifier for the 3rd party Qbrick service</returns>
        public static string GetMediaIdentifier(DataObject dObj)
        {
            // dObj must not be null. A missing tag and an empty value both give "", so callers
            // cannot tell them apart.
            MetaData meta = dObj.MetaData["QbrickMediaId"];

            if (meta != null)
            {
                return meta.Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// URL to get to the image that represent(s) a webpage, slideshow or Qbrick
        /// </summary>
        /// <param name="dObj">The Qbrick to get the image representation for</param>
        /// <returns>URL if image id was found on the Qbrick and existed in the database
        /// Otherwise an empty string</returns>
        public static string GetImageRepresentation(DataObject dObj)
        {
            // Returns the Filename of the object whose id is stored in this tag. A missing tag, a
            // non-integer value or an unknown id all yield "".
            MetaData meta = dObj.MetaData["QbrickThumbnailImageId"];
            int imageId = 0;

            // Check to see if the image id metadata tag exists
            if (meta == null || !int.TryParse(meta.Value, out imageId))
            {
                return "";
            }

            // Check that the referenced image id exists
            DataObject imgObj = null;
            // If no object has this id, imgObj is left null.
            DataFactory.Instance.GetDataObject(imageId, out imgObj);

            if (imgObj == null)
            {
                return "";
            }
            else
            {
                return imgObj.Filename;
            }
        }
    }
}
