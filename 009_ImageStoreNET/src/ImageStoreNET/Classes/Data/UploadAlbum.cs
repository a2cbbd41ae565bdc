/*
 * Holds a read-only summary of an upload album: its name, image count and owning user id. All
 * three are set only by the constructor.
 */
using System;


namespace ImageStoreNET.Classes.Data
{
	public class UploadAlbum
    {
        #region Fields

        private string _name = null;
        private int _nrOfImages = 0;
        private int _userId = 0;

        #endregion Fields

        #region Properties

        public static Type Type
        {
            get { return _dummy.GetType(); }
        }

        public string Name
        {
            get { return _name; }
        }

        public int NrOfImages
        {
            get { return _nrOfImages; }
        }

        public int UserId
        {
            get { return _userId; }
        }
        
        #endregion Properties

        #region Constructors
        
        public UploadAlbum(string name, int nrOfImages, int userId)
        {
            _name = name;
            _nrOfImages = nrOfImages;
            _userId = userId;
        }

        #endregion Constructors

        #region Private fields

        /// <summary>
        /// Supplies the exact runtime type returned by the static Type property.
        /// </summary>
        private static UploadAlbum _dummy = new UploadAlbum(null, 0, 0);

        #endregion Private fields

    }
}
