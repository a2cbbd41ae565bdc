using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Services;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
        /// <summary>
        /// Created on the first read of UsedImagesProvider and reused after that.
        /// </summary>
        private UsedImagesProvider _usedImagesProvider;

        /// <summary>
        /// The service that keeps IS_UsedImages, where the files are used on CMS pages
        /// </summary>
        public UsedImagesProvider UsedImagesProvider
        {
            get
            {
                if ( _usedImagesProvider == null )
                {
                    _usedImagesProvider = new UsedImagesProvider();
                }
                return _usedImagesProvider;
            }
        }

        /// <summary>
        /// The start of the PageIdentity (<see cref="UsedImage.GetPageIdentity"/>) of a page version, or of all
        /// versions of the page when workPageId is 0 or less
        /// </summary>
        private static string GetPageIdentityPrefix( int pageId, int workPageId )
        {
            // Example: page 12, version 3 gives "id=12&workid=3&", and version 0 gives "id=12&".
            // The trailing "&" keeps "id=12" from matching as a prefix of "id=123".
            if ( workPageId > 0 )
            {
                return "id=" + pageId + "&workid=" + workPageId + "&";
            }
            return "id=" + pageId + "&";
        }
    }
}
