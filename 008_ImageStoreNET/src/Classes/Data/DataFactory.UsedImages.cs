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
            if ( workPageId > 0 )
            {
                return "id=" + pageId + "&workid=" + workPageId + "&";
            }
            return "id=" + pageId + "&";
        }

        private bool ClearUsedImages( string pageIdentityPrefix, UsedImageList unusedImages )
        {
            if ( unusedImages != null && unusedImages.Count < 1 )
            {
                return true;
            }

            StringBuilder sql = new StringBuilder( "DELETE FROM IS_UsedImages WHERE PageIdentity LIKE @PageIdentity + '%'" );
            if ( !string.IsNullOrEmpty( SitePrefix ) )
            {
                sql.Append( " AND SiteId = @SiteId" );
            }
            if ( unusedImages != null )
            {
                sql.Append( " AND UsedImageId IN (" );
                for ( int i = 0; i < unusedImages.Count; i++ )
                {
                    if ( i > 0 )
                    {
                        sql.Append( "," );
                    }
                    sql.Append( unusedImages[i].UsedImageId );
                }
                sql.Append( ")" );
            }

            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    using ( SqlCommand cmd = new SqlCommand( sql.ToString(), connection ) )
                    {
                        cmd.Parameters.AddWithValue( "@PageIdentity", pageIdentityPrefix );
                        if ( !string.IsNullOrEmpty( SitePrefix ) )
                        {
                            cmd.Parameters.AddWithValue( "@SiteId", SitePrefix );
                        }
                        cmd.ExecuteNonQuery();
                    }
                } );
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }
    }
}
