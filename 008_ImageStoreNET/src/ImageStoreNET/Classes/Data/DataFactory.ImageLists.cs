using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
        /// <summary>
        /// Gets the settings of an image list (the ImageVault image list property); the defaults when there is none
        /// </summary>
        /// <param name="imageListId">The image list</param>
        /// <param name="nrOfColumns">The number of files per row (default 3)</param>
        /// <param name="maxNrOfRows">The most rows shown, 0 for no limit</param>
        /// <param name="viewThumbnail">0 no thumbnails, 1 small, 2 big thumbnails (default 1)</param>
        /// <returns>True if the image list exists</returns>
        public bool GetImageList( int imageListId, out int nrOfColumns, out int maxNrOfRows, out byte viewThumbnail )
        {
            // These defaults are what the caller gets when imageListId is 0 or less, when no row
            // matches, or when the query throws (the error is only logged). The return value is
            // the only way to tell these cases apart.
            int columns = 3;
            int rows = 0;
            byte thumbnail = 1;
            bool found = false;
            if ( imageListId > 0 )
            {
                try
                {
                    PrepareSqlUtil( "SELECT NrOfColumns, MaxNrOfRows, ViewThumbnail FROM IS_ImageLists WHERE ImageListId = " + imageListId, true, delegate( SqlUtil sqlUtil )
                    {
                        // Only the first row is read, since ImageListId should match at most one.
                        if ( sqlUtil.Read() )
                        {
                            columns = sqlUtil.GetInt32( "NrOfColumns" );
                            rows = sqlUtil.GetInt32( "MaxNrOfRows" );
                            thumbnail = sqlUtil.GetByte( "ViewThumbnail" );
                            found = true;
                        }
                    } );
                }
                catch ( Exception ex )
                {
                    ErrorHandler.Log( ex );
                }
            }
            // The out parameters are assigned here, not inside the delegate, because C# does not
            // let an anonymous method use out or ref parameters. The locals carry the values out.
            nrOfColumns = columns;
            maxNrOfRows = rows;
            viewThumbnail = thumbnail;
            return found;
        }

        /// <summary>
        /// Gets the metadata fields an image list shows, by name
        /// </summary>
        /// <param name="imageListId">The image list</param>
        /// <param name="metaData">The list to add them to (the fields of <see cref="MetaData"/>)</param>
        /// <returns>True if they were read</returns>
        public bool GetSelectedMetaData( int imageListId, MetaDataList metaData )
        {
            string sql = "SELECT IS_ImageListMetaData.MetaDataId FROM IS_ImageListMetaData " +
                "INNER JOIN IS_MetaData ON IS_MetaData.MetaData_id = IS_ImageListMetaData.MetaDataId " +
                "WHERE IS_ImageListMetaData.ImageListId = " + imageListId + " ORDER BY IS_MetaData.MetaData";
            try
            {
                // The ids are collected first and looked up only after the reader delegate
                // returns. On first use, the MetaData lookup runs its own query on IS_MetaData.
                List<int> metaDataIds = new List<int>();
                PrepareSqlUtil( sql, true, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        metaDataIds.Add( sqlUtil.GetInt32( "MetaDataId" ) );
                    }
                } );
                // The order follows the SQL, which sorts by field name. Ids not found in the
                // cached MetaData list are skipped without an error.
                foreach ( int metaDataId in metaDataIds )
                {
                    MetaData field = this.MetaData.GetMetaDataByMetaDataId( metaDataId );
                    if ( field != null )
                    {
                        metaData.Add( field );
                    }
                }
                // This is also true when the list has no fields. Fields are appended to metaData,
                // which is never cleared here.
                return true;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// Adds or updates the image list of a page property (found by imageListId, else by page, version and
        /// property)
        /// </summary>
        /// <param name="pageId">The page</param>
        /// <param name="workPageId">The page version (-1 while it is being saved)</param>
        /// <param name="pageDefinitionId">The property</param>
        /// <param name="imageListId">The image list, 0 for a new one; its id when stored</param>
        /// <param name="nrOfColumns">The number of files per row</param>
        /// <param name="maxNrOfRows">The most rows shown, 0 for no limit</param>
        /// <param name="viewThumbnail">0 no thumbnails, 1 small, 2 big thumbnails</param>
        /// <returns>True if it was stored</returns>
        public bool UpdateImageList( int pageId, int workPageId, int pageDefinitionId, ref int imageListId, int nrOfColumns, int maxNrOfRows, int viewThumbnail )
        {
            // This copy exists because the ref parameter cannot be used inside the delegate.
            // imageListId changes only after the procedure has run, so on an exception the caller
            // keeps its old value.
            int id = imageListId;
            try
            {
                PrepareProcedure( "spUpdateImageList", delegate( SqlCommand cmd )
                {
                    cmd.Parameters.AddWithValue( "@PageId", pageId );
                    cmd.Parameters.AddWithValue( "@WorkPageId", workPageId );
                    cmd.Parameters.AddWithValue( "@PageDefinitionId", pageDefinitionId );
                    SqlParameter idParameter = cmd.Parameters.Add( "@ImageListId", SqlDbType.Int );
                    // The id goes in and comes back through the same parameter, and the value left
                    // there by the procedure replaces it.
                    idParameter.Direction = ParameterDirection.InputOutput;
                    idParameter.Value = id;
                    cmd.Parameters.AddWithValue( "@NrOfColumns", nrOfColumns );
                    cmd.Parameters.AddWithValue( "@MaxNrOfRows", maxNrOfRows );
                    cmd.Parameters.AddWithValue( "@ViewThumbnail", viewThumbnail );
                    cmd.ExecuteNonQuery();
                    // A DBNull left in the parameter makes Convert.ToInt32 throw. That exception
                    // is caught below, and the method returns false.
                    id = Convert.ToInt32( idParameter.Value );
                } );
                imageListId = id;
                // The list counts as stored only when the returned id is positive.
                return id > 0;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// Sets the metadata fields an image list shows (ids of 0 or less are skipped)
        /// </summary>
        public bool SetSelectedMetaData( int imageListId, int[] metaDataIds )
        {
            return SetImageListRows( imageListId, metaDataIds, "IS_ImageListMetaData", delegate( SqlConnection connection, int metaDataId )
            {
                using ( SqlCommand cmd = new SqlCommand( "INSERT INTO IS_ImageListMetaData (ImageListId, MetaDataId) VALUES (" + imageListId + ", " + metaDataId + ")", connection ) )
                {
                    cmd.ExecuteNonQuery();
                }
            } );
        }

        /// <summary>
        /// Sets the files of an image list (ids of 0 or less are skipped)
        /// </summary>
        public bool SetSelectedImages( int imageListId, int[] dataObjectIds )
        {
            return SetImageListRows( imageListId, dataObjectIds, "IS_ImageListImages", delegate( SqlConnection connection, int dataObjectId )
            {
                using ( SqlCommand cmd = new SqlCommand( "spAddImageToImageList", connection ) )
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue( "@ImageListId", imageListId );
                    cmd.Parameters.AddWithValue( "@DataObjectId", dataObjectId );
                    cmd.ExecuteNonQuery();
                }
            } );
        }

        /// <summary>
        /// Moves an image list to a page version (when the page has been saved)
        /// </summary>
        /// <returns>True if the image list exists</returns>
        public bool SetImageListPageIDs( int imageListId, int pageId, int workPageId )
        {
            // Ids of 0 or less never name a stored list, so no query is run for them.
            if ( imageListId <= 0 )
            {
                return false;
            }
            try
            {
                // This is true only when a row changed, which means the list exists.
                return ExecuteSql( "UPDATE IS_ImageLists SET PageId = " + pageId + ", WorkPageId = " + workPageId + " WHERE ImageListId = " + imageListId ) > 0;
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
        }

        /// <summary>
        /// Replaces the rows of an image list in table: deletes them, then adds each id once
        /// </summary>
        private bool SetImageListRows( int imageListId, int[] ids, string table, Action<SqlConnection, int> addRow )
        {
            if ( imageListId <= 0 )
            {
                return false;
            }
            try
            {
                PrepareConnection( delegate( SqlConnection connection )
                {
                    // All old rows are deleted before any are added, so null or empty ids leave
                    // the list with no rows. If an add throws partway, the rows added so far stay,
                    // and false is returned.
                    using ( SqlCommand cmd = new SqlCommand( "DELETE FROM " + table + " WHERE ImageListId = " + imageListId, connection ) )
                    {
                        cmd.ExecuteNonQuery();
                    }
                    List<int> added = new List<int>();
                    // A null ids array is treated as empty.
                    foreach ( int id in ids ?? new int[0] )
                    {
                        // Example: ids {5, 0, 5, 7} add 5 and then 7, because the 0 and the second
                        // 5 are skipped.
                        if ( id > 0 && !added.Contains( id ) )
                        {
                            added.Add( id );
                            // addRow runs on the same connection as the delete, once per kept id,
                            // in array order.
                            addRow( connection, id );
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
    }
}
