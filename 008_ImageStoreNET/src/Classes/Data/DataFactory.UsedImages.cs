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
        /// Gets the places where a file is used
        /// </summary>
        /// <param name="dataObjectId">The file</param>
        /// <param name="usedImages">The list to add them to</param>
        /// <returns>True if they were read</returns>
        public bool GetUsedImages( int dataObjectId, UsedImageList usedImages )
        {
            try
            {
                return UsedImagesProvider.GetUsageOfImage( dataObjectId, usedImages );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// Gets the files used on a version of a page (on this site); workPageId 0 or less means all versions
        /// </summary>
        /// <param name="pageId">The page</param>
        /// <param name="workPageId">The page version</param>
        /// <param name="usedImages">The list to add them to</param>
        /// <returns>True if they were read</returns>
        public bool GetUsedImages( int pageId, int workPageId, UsedImageList usedImages )
        {
            string sql = "SELECT UsedImageId, PageIdentity, OriginalId, Url, SiteId FROM IS_UsedImages WHERE PageIdentity LIKE @PageIdentity + '%'";
            if ( !string.IsNullOrEmpty( SitePrefix ) )
            {
                sql += " AND SiteId = @SiteId";
            }
            sql += " ORDER BY UsedImageId";
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    using ( SqlCommand cmd = new SqlCommand( sql, connection ) )
                    {
                        cmd.Parameters.AddWithValue( "@PageIdentity", GetPageIdentityPrefix( pageId, workPageId ) );
                        if ( !string.IsNullOrEmpty( SitePrefix ) )
                        {
                            cmd.Parameters.AddWithValue( "@SiteId", SitePrefix );
                        }
                        using ( SqlUtil sqlUtil = new SqlUtil( cmd, true ) )
                        {
                            while ( sqlUtil.Read() )
                            {
                                usedImages.Add( new UsedImage( sqlUtil.GetInt32( "UsedImageId" ), sqlUtil.GetString( "PageIdentity" ), sqlUtil.GetInt32( "OriginalId" ), sqlUtil.GetString( "Url" ), sqlUtil.GetString( "SiteId" ) ) );
                            }
                        }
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

        /// <summary>
        /// Stores used images: new ones (UsedImageId -1) are added, the others updated
        /// </summary>
        /// <param name="images">The used images</param>
        /// <returns>True if all were stored</returns>
        public bool UpdateUsedImages( UsedImageList images )
        {
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    foreach ( UsedImage image in images )
                    {
                        using ( SqlCommand cmd = new SqlCommand( "spUpdateUsedImages", connection ) )
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue( "@UsedImageId", image.UsedImageId );
                            cmd.Parameters.AddWithValue( "@SiteId", (object) image.SitePrefix ?? DBNull.Value );
                            cmd.Parameters.AddWithValue( "@PageIdentity", image.PageIdentity );
                            cmd.Parameters.AddWithValue( "@OriginalId", image.OriginalId );
                            cmd.Parameters.AddWithValue( "@Url", (object) image.Url ?? DBNull.Value );
                            cmd.ExecuteNonQuery();
                        }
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

        /// <summary>
        /// Removes used images of a version of a page (on this site): those in unusedImages, or all when it is null;
        /// workPageId 0 or less means all versions
        /// </summary>
        /// <param name="pageId">The page</param>
        /// <param name="workPageId">The page version</param>
        /// <param name="unusedImages">The used images to remove, or null for all</param>
        /// <returns>True if they were removed</returns>
        public bool ClearUsedImages( int pageId, int workPageId, UsedImageList unusedImages )
        {
            return ClearUsedImages( GetPageIdentityPrefix( pageId, workPageId ), unusedImages );
        }

        /// <summary>
        /// Removes from the list, and from the database, the used images on page versions that are deleted
        /// </summary>
        /// <param name="usedImages">The used images to check</param>
        public void CheckUsedImagesForRemovedVersions( UsedImageList usedImages )
        {
            for ( int i = 0; i < usedImages.Count; i++ )
            {
                UsedImage usedImage = usedImages[i];
                if ( !string.IsNullOrEmpty( SitePrefix ) && usedImage.SitePrefix != SitePrefix )
                {
                    continue;
                }
                if ( !IPage.IsPageDeleted( usedImage.PageIdentity ) )
                {
                    continue;
                }

                // the whole page version is gone: clear all its used images
                string pageIdentityPrefix = usedImage.PageIdentity;
                int index = pageIdentityPrefix.IndexOf( "&pagedefinitionid=", StringComparison.OrdinalIgnoreCase );
                if ( index > 0 )
                {
                    pageIdentityPrefix = pageIdentityPrefix.Substring( 0, index + 1 );
                }
                ClearUsedImages( pageIdentityPrefix, null );
                for ( int j = usedImages.Count - 1; j >= i; j-- )
                {
                    if ( usedImages[j].PageIdentity.StartsWith( pageIdentityPrefix ) && usedImages[j].SitePrefix == usedImage.SitePrefix )
                    {
                        usedImages.RemoveAt( j );
                    }
                }
                i--;
            }
        }

        /// <summary>
        /// Whether a file is used on a page version that still exists
        /// </summary>
        public bool IsDataObjectInUse( int dataObjectId )
        {
            UsedImageList usedImages = new UsedImageList();
            GetUsedImages( dataObjectId, usedImages );
            CheckUsedImagesForRemovedVersions( usedImages );
            return usedImages.Count > 0;
        }

        /// <summary>
        /// Gets the published version of a page
        /// </summary>
        /// <param name="pageId">The page</param>
        /// <param name="workPageId">The id of its published version, 0 if there is none</param>
        /// <returns>True if the page has a published version</returns>
        public bool GetPublishedWorkPageId( int pageId, out int workPageId )
        {
            workPageId = 0;
            try
            {
                EPiServer.Core.PageData page = EPiServer.Global.EPDataFactory.GetPage( new EPiServer.Core.PageReference( pageId ), EPiServer.Security.AccessLevel.NoAccess );
                if ( page != null && page.Status == EPiServer.Core.VersionStatus.Published )
                {
                    workPageId = page.WorkPageID;
                }
            }
            catch ( EPiServer.Core.PageNotFoundException )
            {
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
            }
            return workPageId > 0;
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
