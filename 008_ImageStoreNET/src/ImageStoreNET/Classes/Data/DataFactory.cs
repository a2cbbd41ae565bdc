/*
 * Builds and runs SQL queries that find, remove and load image data objects, and turns each result
 * row into a DataObject. The GetImages overloads fill in defaults and pass their arguments down to
 * the fullest overload. That overload assembles one SELECT from album, category, keyword,
 * metadata, added-by-user, archive-date and hit-limit filters. It then reuses the same query text
 * as a derived table to attach categories and metadata to the returned objects. Every query runs
 * through PrepareSqlUtil with a callback that reads the rows, and ReadDataObject maps the shared
 * column set. RemoveOldFilesFromUploadAlbum deletes rows with no album once they pass an age
 * threshold, and GetFilesByMetadata returns the objects in an album subtree that carry a given
 * metadata value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Reflection;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.CMS.EPiServerInterfaces;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory : IDataFactory
    {
        /// <summary>
        /// Removes files older than DaysToKeepImagesInUpload from the upload album
        /// </summary>
        public void RemoveOldFilesFromUploadAlbum( out int deleteCounter, out int deleteFailedCounter )
        {
            // Out parameters must be assigned on every path, including the early exit when the
            // retention setting is zero or negative. In that case nothing is deleted and both
            // counts stay 0.
            deleteCounter = 0;
            deleteFailedCounter = 0;

            // C# does not allow out parameters to be used inside an anonymous method, so the
            // callback counts into these locals. They are copied to the out parameters after the
            // query completes.
            int tDeleteCounter = 0;
            int tDeleteFailedCounter = 0;

            // A value of zero or below turns the cleanup off.
            if ( this.DaysToKeepImagesInUpload > 0 )
            {
                // Example: with 30 days to keep, the threshold is 30 days before now. Only the
                // date part is written into the SQL, so the comparison is against midnight of that
                // day.
                DateTime dtThresholdDate = DateTime.Now.AddDays( this.DaysToKeepImagesInUpload * -1 );

                // Rows with a NULL Album_id are the objects that have not been placed in an album,
                // and these are the only candidates for removal.
                string sql = "select DataObject_id from IS_DataObjects where DateAdded < '" + dtThresholdDate.ToString( "yyyy-MM-dd" ) + "' and Album_id is null";   
                try
                {
                    PrepareSqlUtil( sql, true, delegate( Se.AlteTec.Data.SqlUtil sqlUtil ) 
                    {
                        while ( sqlUtil.Read() )
                        {
                            int dataObjectId = sqlUtil.GetInt32("DataObject_id");
                            // A null return from RemoveDataObject counts as a failed removal. The
                            // loop then moves on to the next id rather than stopping.
                            DataObject dataObject = this.RemoveDataObject( dataObjectId );
                            if ( dataObject == null )
                            {
                                tDeleteFailedCounter++;
                                Log.Warn( string.Format( "File with id = {0} wasn't removed. Please remove this file manualy.", dataObjectId ) );
                            }
                            else
                            {
                                tDeleteCounter++;
                            }
                        }
                    } );
                    // These assignments are skipped when an exception is thrown, so in that case
                    // the caller never sees partial counts through the out parameters.
                    deleteCounter = tDeleteCounter;
                    deleteFailedCounter = tDeleteFailedCounter;
                }
                catch ( Exception ex )
                {
                    // Any failure, whether from the query or from a removal, is wrapped with the
                    // method name, and the original exception is kept as the inner exception.
                    throw new ApplicationException( "Exception in DataFactory.RemoveOldFilesFromUploadAlbum: " + ex.Message, ex );
                }
            }
        }

        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="categoryId">category id</param>
        /// <param name="populateCategories">Weather category data should be populated in returned dataobject</param>
        /// <param name="populateMetadata">Weather metadata should be populated in returned dataobject</param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <returns>Returns DataObjectList with data objects.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, int categoryId, bool populateCategories, bool populateMetadata, User searchingUser, bool recursive )
        {
            // Passing an empty username means no Username filter is added further down, because
            // the full overload only filters when the username is non-empty.
            return this.GetImages( albumId, archivedOption, categoryId, populateCategories, populateMetadata, string.Empty, searchingUser, recursive );
        }

        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="categoryId">category id</param>
        /// <param name="populateCategories">Weather category data should be populated in returned dataobject</param>
        /// <param name="populateMetadata">Weather metadata should be populated in returned dataobject</param>
        /// <param name="username">Current username</param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <returns>Returns DataObjectList with data objects.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, int categoryId, bool populateCategories, bool populateMetadata, string username, User searchingUser, bool recursive )
        {
            // An id that matches no category gives a null list, and a null list adds no category
            // filter at all rather than returning no results.
            Category category = Categories.GetCategoryById( categoryId );

            CategoryList categoryList = null;
            if ( category != null )
            {
                categoryList = new CategoryList( category );
            }

            return this.GetImages( albumId, archivedOption, null, categoryList, SearchConditions.None, null, null, populateCategories, populateMetadata, username, searchingUser, recursive );
        }

        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <returns>Returns DataObjectList with data objects.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, User searchingUser, bool recursive )
        {
            // This is the plainest search: no search text, categories, metadata or added-by
            // filter, and nothing is populated on the returned objects.
            return this.GetImages( albumId, archivedOption, null, null, SearchConditions.None, null, null, false, false, string.Empty, searchingUser, recursive );
        }

        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="searchString">search string</param>
        /// <param name="categories">categories</param>
        /// <param name="categorySearchCondition">described here <see cref="SearchConditions"></see></param>
        /// <param name="metaData">Meta data</param>
        /// <param name="iptcOptions">Iptc idscanning options.<see cref="ImageScanningOptions.IptcKeyOptions"></see></param>
        /// <param name="populateCategories">Weather category data should be populated in returned dataobject</param>
        /// <param name="populateMetadata">Weather metadata should be populated in returned dataobject</param>
        /// <param name="username">Current username</param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <returns>Returns DataObjectList with data objects.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, string searchString, CategoryList categories, SearchConditions categorySearchCondition, MetaDataList metaData, IptcKeyList iptcOptions, bool populateCategories, bool populateMetadata, string username, User searchingUser, bool recursive )
        {
            // AddedBySearchOptions.Invalid turns the added-by-user filter off, whatever the
            // added-by string is.
            return this.GetImages( albumId, archivedOption, searchString, categories, categorySearchCondition, metaData, iptcOptions, null, AddedBySearchOptions.Invalid, populateCategories, populateMetadata, username, searchingUser, recursive );
        }

        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="searchString">search string</param>
        /// <param name="categories">categories</param>
        /// <param name="searchCondition">described here <see cref="SearchConditions"></see></param>
        /// <param name="metaData">Meta data</param>
        /// <param name="iptcOptions">Iptc idscanning options.<see cref="ImageScanningOptions.IptcKeyOptions"></see></param>
        /// <param name="addedBySearchString">For searching added by this user only.</param>
        /// <param name="addedBySearchOption">How should the searchstring be splitted and checked towards added by users, see more here.<see cref="AddedBySearchOptions"></see></param>
        /// <param name="populateCategories">Weather category data should be populated in returned dataobject</param>
        /// <param name="populateMetadata">Weather metadata should be populated in returned dataobject</param>
        /// <param name="username">Current username</param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <returns>Returns array of dataobject id.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, string searchString, ICategoryList categories, SearchConditions searchCondition, IMetaDataList metaData, IptcKeyList iptcOptions, string addedBySearchString, AddedBySearchOptions addedBySearchOption, bool populateCategories, bool populateMetadata, string username, User searchingUser, bool recursive )
        {
            // A maxHits of -1 means no TOP clause and no ORDER BY are added.
            return this.GetImages( albumId, archivedOption, searchString, categories, searchCondition, metaData, iptcOptions, addedBySearchString, addedBySearchOption, populateCategories, populateMetadata, username, searchingUser, recursive, -1 );
        }

        /// <summary>
        /// Maps one row that has the column set shared by GetFilesByMetadata and GetImages. Both of
        /// those callers must select every column read here, including MetaDataDefaultValue.
        /// </summary>
        private static DataObject ReadDataObject( Se.AlteTec.Data.SqlUtil sqlUtil, int albumId )
        {
            int dataObjectId = sqlUtil.GetInt32( "DataObject_id" );
            string path = sqlUtil.GetString( "Path" );
            DataObjectFormatInformation formatInfo = null;
            // FileSize comes from a joined format table. A NULL value is taken to mean the object
            // has no format row, so formatInfo stays null and only a warning is logged.
            bool dbIsNullFileSize = sqlUtil.IsDBNull( "FileSize" );
            if ( !dbIsNullFileSize )
            {
                formatInfo = new DataObjectFormatInformation( dataObjectId, sqlUtil.GetString( "Format" ), sqlUtil.GetInt( "Width" ), sqlUtil.GetInt( "Height" ), sqlUtil.GetLong( "FileSize" ), sqlUtil.GetString( "Depth" ), sqlUtil.GetInt( "Resolution" ), sqlUtil.GetString( "ColorSpace" ), sqlUtil.GetString( "Extension" ), sqlUtil.GetBit( "Drawable" ), sqlUtil.GetBit( "ContainsColorProfile" ) );
            }
            else
            {
                Log.Warn( "Missing DataObjectFormatInformation for dataobject with id " + dataObjectId );
            }
            return new DataObject( dataObjectId, sqlUtil.GetInt32( "Album_id", albumId ), sqlUtil.GetString( "Username" ), sqlUtil.GetDateTime( "DateAdded" ), path, sqlUtil.GetInt32( "Type_id" ), sqlUtil.GetString( "Name" ), sqlUtil.GetInt32( "Flag" ), sqlUtil.GetString("MetaDataDefaultValue"), formatInfo );
        }


        /// <summary>
        /// Gets the data objects in the album and its sub albums that have the given meta data value
        /// </summary>
        /// <param name="album">album</param>
        /// <param name="metaData">Meta data</param>
        /// <returns>Returns DataObjectList with data objects.</returns>
        public DataObjectList GetFilesByMetadata( Album album, MetaData metaData )
        {
            // The list is created inside the callback, so the method returns null if
            // PrepareSqlUtil never invokes it. A query with no matching rows gives an empty list
            // instead.
            DataObjectList list = null;

            // The album subtree uses nested-set bounds: Lft >= album.Left and Rgt <= album.Right
            // include the album itself and all of its descendants. The TOP 1 subquery orders
            // Language descending, so an 'en' value is chosen before a language-neutral '' value.
            // Only the metadata value is SQL-encoded; the id and bounds are numbers.
            string sql = @"
SELECT DISTINCT o.DataObject_id, o.Album_id, o.Username, o.DateAdded, o.Path, o.Type_id, o.Name, o.Flag, 
				f.Format, f.Width, f.Height, f.FileSize, f.Depth, f.Resolution, f.ColorSpace, f.Extension, f.Drawable, f.ContainsColorProfile, 
				(	SELECT TOP 1 IS_MetaDataLinkDataObjects.[MetaDataValue] 
					FROM IS_MetaDataLinkDataObjects 
					INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 
					WHERE IS_MetaData.[DefaultShow] = 1 
					AND IS_MetaDataLinkDataObjects.[DataObject_id] = o.[DataObject_id]
					AND (IS_MetaDataLinkDataObjects.[Language] = 'en' OR IS_MetaDataLinkDataObjects.[Language] = '')
					order by IS_MetaDataLinkDataObjects.[Language] desc
				 ) AS MetaDataDefaultValue
from	IS_MetaDataLinkDataObjects mdo,
		IS_albums a,
		IS_DataObjects o,
		IS_FormatInformations f
where	Metadata_id = " + metaData.MetaDataId + @" 
and		MetadataValue = '" + SqlUtil.SqlEncode( metaData.Value ?? string.Empty ) + @"' 
and		a.Lft >= " + album.Left + @" 
and		a.Rgt <= " + album.Right + @"
and		mdo.DataObject_id = o.DataObject_id
and		a.Album_id = o.Album_id
--and		CONVERT(DATETIME,'2010-10-19',121) < ISNULL( o.ArchivedAfterDate, CONVERT(DATETIME,'9999-12-31',121))
--and		CONVERT(DATETIME,'2010-10-19',121) > ISNULL( o.ArchivedBeforeDate, CONVERT(DATETIME,'1753-01-01',121))
and		f.DataObject_id = o.DataObject_id";

            // The full SQL text is built into the debug message only when debug logging is on.
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "sql = " + sql );
            }

            try
            {
                // Collects the found ids as a comma-terminated list, for example "12,15,", for the
                // debug message below. It stays empty when debug logging is off.
                StringBuilder dataObjectsIds = new StringBuilder(); 
                PrepareSqlUtil( sql, delegate( Se.AlteTec.Data.SqlUtil sqlUtilel )
                {
                    list = new DataObjectList();
                    while ( sqlUtilel.Read() )
                    {
                        // album.Id is passed as the fallback album for each row.
                        DataObject dataObject = ReadDataObject( sqlUtilel, album.Id );
                        list.Add( dataObject );
                        if ( Log.IsDebugEnabled )
                        {
                            dataObjectsIds.AppendFormat( "{0},", dataObject.Id );
                        }
                    }
                } );
               

                if ( Log.IsDebugEnabled )
                {
                    Log.Debug( "DataObjects found : " + dataObjectsIds );
                }

            }
            catch ( Exception ex )
            {
                // The error is logged here, and a bare throw then rethrows it with its original
                // stack trace.
                ErrorHandler.Log( ex );
                throw;
            }

            return list;

        }


        /// <summary>
        /// Gets array of dataobject id for current user and album.
        /// </summary>
        /// <param name="albumId">album id</param>
        /// <param name="archivedOption">described here <see cref="ArchiveSearchOptions"></see></param>
        /// <param name="searchString">search string</param>
        /// <param name="categories">categories</param>
        /// <param name="searchCondition">described here <see cref="SearchConditions"></see></param>
        /// <param name="metaData">Meta data</param>
        /// <param name="iptcOptions">Iptc idscanning options.<see cref="ImageScanningOptions.IptcKeyOptions"></see></param>
        /// <param name="addedBySearchString">For searching added by this user only.</param>
        /// <param name="addedBySearchOption">How should the searchstring be splitted and checked towards added by users, see more here.<see cref="AddedBySearchOptions"></see></param>
        /// <param name="populateCategories">Weather category data should be populated in returned dataobject</param>
        /// <param name="populateMetadata">Weather metadata should be populated in returned dataobject</param>
        /// <param name="username">Current username</param>
        /// <param name="searchingUser">User.<see cref="User"></see></param>
        /// <param name="recursive">Search recursive or not</param>
        /// <param name="maxHits">Maximum returned hits</param>
        /// <returns>Returns array of dataobject id.</returns>
        public DataObjectList GetImages( int albumId, ArchiveSearchOptions archivedOption, string searchString, ICategoryList categories, SearchConditions searchCondition, IMetaDataList metaData, IptcKeyList iptcOptions, string addedBySearchString, AddedBySearchOptions addedBySearchOption, bool populateCategories, bool populateMetadata, string username, User searchingUser, bool recursive, int maxHits )
        {
            // The log message lists the arguments but not maxHits.
            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "GetImages(" + albumId + "," + archivedOption + "," + searchString + "," + categories + "," + searchCondition + "," + metaData + "," + iptcOptions + "," + addedBySearchString + "," + addedBySearchOption + "," + populateCategories + "," + populateMetadata + "," + username + "," + searchingUser + "," + recursive + ")" );
            }

            DataObjectList images = null;


            int searchedId;
            // A search text that parses as an integer is first tried as a data object id. Example:
            // "42" returns object 42 on its own, but only if it exists, the user may view it and
            // it lies within the requested album. Otherwise the search continues below and treats
            // "42" as ordinary text.
            if ( int.TryParse( searchString, out searchedId ) )
            {
                DataObject dataObject;
                GetDataObject( searchedId, out dataObject );

                if ( dataObject != null && HasViewingRights( dataObject, searchingUser ) && IsInAlbum( dataObject, albumId ) )
                {
                    images = new DataObjectList();
                    images.Add(dataObject);
                    return images;
                }

            }

            string albumCondition = null;
            // CalculateAlbumCondition may replace both albumCondition and username. When it
            // returns false the method returns null, not an empty list.
            if ( !CalculateAlbumCondition( albumId, recursive, searchingUser, ref albumCondition, ref username ) )
            {
                return images;
            }


            StringBuilder strIDs = new StringBuilder();
            // Builds a comma-separated id list for the SQL IN clause. For example, categories with
            // ids 3 and 7 give "3,7".
            if ( categories != null && categories.Count > 0 )
            {
                // compile a csv category id list
                for ( int i = 0; i < categories.Count; i++ )
                {
                    strIDs.Append( categories[i].Id );
                    if ( i + 1 < categories.Count )
                    {
                        strIDs.Append( "," );
                    }
                }
            }

            // With SearchConditions.And an object must be linked to every listed category. For two
            // categories that is HAVING COUNT >= 2. Any other condition needs only one match. The
            // value is only used when strIDs is non-empty.
            int minMatches = 1;
            if ( categories != null )
            {
                if ( searchCondition == SearchConditions.And )
                {
                    minMatches = categories.Count;
                }
            }

            string sqlKeywordCondition = "";
            // Builds a subquery that matches object names. Each phrase becomes a Name LIKE test,
            // or NOT LIKE when the phrase is marked Exclude, and the tests are joined with AND, so
            // a name must satisfy every phrase.
            if ( !string.IsNullOrEmpty( searchString ) )
            {
                SearchPhraseList searchPhrases = new SearchPhraseList( searchString );
                sqlKeywordCondition += " SELECT DataObject_id FROM IS_DataObjects WHERE ";
                for ( int i = 0; i < searchPhrases.Count; i++ )
                {
                    SearchPhrase searchPhrase = searchPhrases[i];
                    sqlKeywordCondition += " Name " + ( searchPhrase.Exclude ? "NOT " : "" ) + "LIKE '" + FormatSearchParam( SqlUtil.SqlEncode( searchPhrase.Value ), searchCondition ) + "'";
                    if ( i + 1 < searchPhrases.Count )
                    {
                        sqlKeywordCondition += " AND";
                    }
                }
            }

            StringBuilder sqlDataObjectOrMetaDataCondition = new StringBuilder();
            // The text search matches an object when its metadata or its name satisfies all
            // phrases. The metadata branch is ANDed per link row, so all phrases must match within
            // one metadata value, and the name branch from above is added with UNION.
            if ( !string.IsNullOrEmpty( searchString ) )
            {
                // The search text is parsed again here in the same way as for the name subquery,
                // so both branches see the same phrases.
                SearchPhraseList searchPhrases = new SearchPhraseList( searchString );
                sqlDataObjectOrMetaDataCondition.Append( @" IS_DataObjects.DataObject_id IN(SELECT DataObject_id FROM IS_MetaDataLinkDataObjects 
					WHERE " );
                for ( int i = 0; i < searchPhrases.Count; i++ )
                {
                    SearchPhrase searchPhrase = searchPhrases[i];
                    sqlDataObjectOrMetaDataCondition.Append( " MetaDataValue " + ( searchPhrase.Exclude ? "NOT " : "" ) + "LIKE '" + FormatSearchParam( SqlUtil.SqlEncode( searchPhrase.Value ), searchCondition ) + "'" );
                    if ( i + 1 < searchPhrases.Count )
                    {
                        sqlDataObjectOrMetaDataCondition.Append( " AND" );
                    }
                }
                sqlDataObjectOrMetaDataCondition.Append( " UNION " + sqlKeywordCondition );
                sqlDataObjectOrMetaDataCondition.Append( ")" );
            }

            // Each metadata entry with a non-empty value adds its own IN subquery limited to that
            // MetaData_id. These are ANDed, so an object must meet every such filter and the text
            // search as well.
            if ( metaData != null && metaData.Count > 0 )
            {
                for ( int i = 0; i < metaData.Count; i++ )
                {
                    MetaData m = metaData[i];
                    if ( !String.IsNullOrEmpty( m.Value ) )
                    {
                        StringBuilder strTemp = new StringBuilder();
                        strTemp.Append( @" IS_DataObjects.DataObject_id IN(SELECT DataObject_id FROM IS_MetaDataLinkDataObjects 
						WHERE MetaData_id = " + m.MetaDataId + " AND " );

                        // The continue statements inside this switch go on to the next metadata
                        // entry. The half-built strTemp is thrown away, so a date with no value or
                        // an unsupported value type adds no filter.
                        switch (m.MetaDataType.ValueType)
                        {
                            case MetaDataTypeValueTypes.Date:
                                if ( m.DateValue.IsNull )
                                {
                                    continue;
                                }
                                // Style 121 parses the stored text as a datetime, and style 112
                                // turns it into yyyymmdd digits. Converting those to int lets the
                                // comparison work day by day and ignore the time of day.
                                strTemp.Append( "convert(int,convert(varchar,convert(datetime,MetaDataValue, 121),112)) " );
                                strTemp.Append( " " + ConstantStore.GetSearchConditionSQLSymbol( m.SearchCondition ) + " " );
                                // The search date goes through the same conversion to yyyymmdd, so
                                // both sides of the comparison are integers of the same form.
                                strTemp.Append( " convert(int,convert(varchar," + SqlUtil.SqlEncodeDateTime( m.DateValue.DateTime, true ) + ",112)) " );
                                break;

                            case MetaDataTypeValueTypes.Text:
                            case MetaDataTypeValueTypes.LongText:
                                // With Like, the value is split into phrases that are ANDed, in
                                // the same way as the main text search. FormatSearchParam receives
                                // the method's searchCondition argument here, not the entry's own
                                // condition.
                                if ( m.SearchCondition == SearchConditions.Like )
                                {
                                    string searchPostfix = ConstantStore.GetSearchConditionSQLSymbol( m.SearchCondition );
                                    SearchPhraseList searchPhrases = new SearchPhraseList(m.Value);
                                    for ( int j = 0; j < searchPhrases.Count; j++ )
                                    {
                                        strTemp.Append(" MetaDataValue " + (searchPhrases[j].Exclude ? "NOT " : "") + searchPostfix + " '" + FormatSearchParam(SqlUtil.SqlEncode(searchPhrases[j].Value), searchCondition) + "'");
                                        if ( j + 1 < searchPhrases.Count ) {
                                            strTemp.Append( " AND" );
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other condition compares the whole encoded value once,
                                    // using the SQL operator that ConstantStore gives for the
                                    // condition.
                                    strTemp.Append( "MetaDataValue" );
                                    strTemp.Append( " " + ConstantStore.GetSearchConditionSQLSymbol( m.SearchCondition ) + " " );
                                    strTemp.Append( "'" + SqlUtil.SqlEncode( m.Value ) + "'" );
                                }
                                break;

                            default:
                                continue;
                        }

                        strTemp.Append( ")" );
                        // AND is added only between conditions, so the first condition needs no
                        // leading operator whether or not a text search came first.
                        if ( sqlDataObjectOrMetaDataCondition.Length > 0 )
                        {
                            sqlDataObjectOrMetaDataCondition.Append( " AND " );
                        }
                        sqlDataObjectOrMetaDataCondition.Append( strTemp.ToString() );
                    }
                }
            }

            string strUsernameIn = null;

            // The added-by filter runs only when both a string and a valid option are given. When
            // it runs, it limits results to objects whose Username is among the users found.
            if ( (addedBySearchString != null) && (addedBySearchOption != AddedBySearchOptions.Invalid) )
            {

                string[] addedBySearchStringArray;
                switch ( addedBySearchOption )
                {
                    case AddedBySearchOptions.MatchEachWord:
                        // The text is split on single spaces, so repeated spaces leave empty
                        // items. The Trim check below skips those.
                        addedBySearchStringArray = addedBySearchString.Split( ' ' );
                        break;
                    case AddedBySearchOptions.MatchCompleteString:
                    default:
                        addedBySearchStringArray = new string[] { addedBySearchString };
                        break;
                }


                if ( addedBySearchStringArray.Length > 0 )
                {
                    Se.AlteTec.StringList sl_usernames = new Se.AlteTec.StringList();
                    foreach ( string as_item in addedBySearchStringArray )
                    {
                        if ( as_item != null && as_item.Trim().Length > 0 )
                        {

                            string trimmedItem = as_item.Trim();

                            // Each word or the whole string goes to the security layer's user
                            // search. Every user it returns is added to the list of allowed
                            // usernames.
                            UserList userList = DataFactory.Instance.ISecurity.Search( UserType.AnyUserSid, true, trimmedItem, null, null, null, null );

                            for ( int i = 0; (userList != null) && (i < userList.Count); i++ )
                            {
                                string username2 = userList[i].Name;
                                // Each name is SQL-encoded and quoted, ready to go into the IN
                                // list.
                                sl_usernames.Add( "'" + SqlUtil.SqlEncode( username2 ?? string.Empty ) + "'" );
                            }
                        }
                    }
                    strUsernameIn = sl_usernames.ToString( "," );

                    // If no user matched, the method returns null before any image query runs. The
                    // caller gets null, not an empty list.
                    if ( String.IsNullOrEmpty( strUsernameIn ) )
                    {
                        // no matches on username, so don't search for pictures
                        return images;
                    }

                    // Trailing commas are removed. If nothing is left after that, the search also
                    // ends with null.
                    if ( strUsernameIn.EndsWith( "," ) )
                    {
                        strUsernameIn = strUsernameIn.TrimEnd( ',' );
                        if ( strUsernameIn.Length == 0 )
                        {
                            // no matches on username, so don't search for pictures
                            return images;
                        }
                    }
                }
            }

            StringBuilder sq = new StringBuilder();
            // When a hit limit is set, TOP keeps only that many rows. The ORDER BY added further
            // down makes those the most recently added objects.
            if ( maxHits > 0 )
            {
                sq.Append( "SELECT DISTINCT TOP " + maxHits + " IS_DataObjects.DataObject_id, " );
            }
            else
            {
                sq.Append( "SELECT DISTINCT IS_DataObjects.DataObject_id, " );
            }

            // The current UI culture name, for example "en-US", selects the language-specific
            // default-shown metadata value.
            string langName = System.Globalization.CultureInfo.CurrentUICulture.Name;

            // Two LEFT JOINs fetch the default-shown metadata value: one in the language-neutral
            // '' and one in the UI language. ISNULL prefers the UI language value. The LEFT JOIN
            // to IS_FormatInformations keeps objects that have no format row, and ReadDataObject
            // handles those by their NULL FileSize.
            sq.Append( @"IS_DataObjects.Album_id, IS_DataObjects.Username, IS_DataObjects.DateAdded, IS_DataObjects.Path, IS_DataObjects.Type_id, 
	IS_DataObjects.Name, IS_DataObjects.Flag, 
	IS_FormatInformations.Format, 
	IS_FormatInformations.Width, 
	IS_FormatInformations.Height, 
	IS_FormatInformations.FileSize, 
	IS_FormatInformations.Depth, 
	IS_FormatInformations.Resolution, 
	IS_FormatInformations.ColorSpace, 
	IS_FormatInformations.Extension, 
	IS_FormatInformations.Drawable, 
	IS_FormatInformations.ContainsColorProfile,
    ISNULL(MetaDataUserLanguage.[MetaDataValue], MetaDataDefault.[MetaDataValue]) as MetaDataDefaultValue
 FROM IS_DataObjects
 LEFT JOIN 	(SELECT IS_MetaDataLinkDataObjects.[DataObject_id], IS_MetaDataLinkDataObjects.[MetaDataValue] 
	 FROM IS_MetaDataLinkDataObjects INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id]
	 WHERE IS_MetaData.[DefaultShow] = 1
	 AND IS_MetaDataLinkDataObjects.[Language] = '')
AS MetaDataDefault ON MetaDataDefault.[DataObject_id] = IS_DataObjects.[DataObject_id]
LEFT JOIN 	(SELECT IS_MetaDataLinkDataObjects.[DataObject_id], IS_MetaDataLinkDataObjects.[MetaDataValue] 
	 FROM IS_MetaDataLinkDataObjects INNER JOIN IS_MetaData ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id]
	 WHERE IS_MetaData.[DefaultShow] = 1
	 AND IS_MetaDataLinkDataObjects.[Language] = '" + langName + @"')
AS MetaDataUserLanguage ON MetaDataUserLanguage.[DataObject_id] = IS_DataObjects.[DataObject_id]
 LEFT JOIN IS_FormatInformations ON IS_FormatInformations.DataObject_id = IS_DataObjects.DataObject_id" );

            // The album condition from CalculateAlbumCondition is joined as a table source. It
            // must expose the alias albumConditions with an album_id column, because the ON clause
            // refers to them.
            if ( !string.IsNullOrEmpty( albumCondition ) )
            {
                sq.Append( "\r\nINNER JOIN " );
                sq.Append( albumCondition );
                sq.Append( " ON albumConditions.album_id = IS_DataObjects.album_id " );
            }

            // WHERE 1 = 1 lets every later filter start with AND, whichever filters are present.
            sq.Append( @"
WHERE 1 = 1" );

            // An album id of -1 selects objects that have no album. When a user prefix is
            // configured, these are further limited to usernames that start with that prefix.
            if ( albumId == -1 )
            {
                sq.Append( " AND IS_DataObjects.album_id IS NULL " );
                if ( DataFactory.Instance.UserPrefix != "" )
                {
                    sq.Append( " AND IS_DataObjects.Username LIKE '" + DataFactory.Instance.UserPrefix + "%' " );
                }
            }
            else
            {
                // Only the system user gets an explicit album filter here, and only for positive
                // album ids. An album id of 0 searches every album, and other users are limited
                // through the albumConditions join instead.
                if ( searchingUser.Name == SystemUser.Name && albumId > 0 )
                {
                    if ( recursive == false )
                    {
                        sq.Append( " AND IS_DataObjects.album_id = " + albumId + " " );
                    }
                    else
                    {
                        // For recursive searches the album's nested-set bounds select it and all
                        // of its descendants. An id that is not in the index falls back to the
                        // root album's bounds, which cover the whole tree.
                        Album requestedAlbum = RootAlbum.GetIndexedAlbum( albumId );
                        if ( requestedAlbum == null )
                        {
                            requestedAlbum = RootAlbum;
                        }
                        sq.Append( " AND (IS_DataObjects.album_id = " + albumId + " OR Album_id IN( SELECT Album_id FROM IS_Albums WHERE Lft >= " + requestedAlbum.Left + " AND Rgt <= " + requestedAlbum.Right + " ) ) " );
                    }
                }
            }

            if ( strIDs.Length > 0 )
            {
                // The GROUP BY and HAVING use minMatches to choose between any-category and
                // all-categories matching.
                sq.Append( " AND IS_DataObjects.DataObject_id IN( SELECT DataObject_id FROM IS_DataObjectCategories WHERE Category_id IN(" + strIDs + ") GROUP BY DataObject_id HAVING COUNT(DataObject_id) >= " + minMatches + ")" );
            }

            if ( !string.IsNullOrEmpty( username ) )
            {
                sq.Append( " AND IS_DataObjects.Username = '" + SqlUtil.SqlEncode( username ) + "'" );
            }

            if ( sqlDataObjectOrMetaDataCondition.Length > 0 )
            {
                sq.Append( " AND (" + sqlDataObjectOrMetaDataCondition + ")" );
            }

            if ( strUsernameIn != null )
            {
                sq.Append( " AND IS_DataObjects.Username IN(" + strUsernameIn + ")" );
            }

            // Invalid is treated as NotArchived. Both, and any value at or above it, adds no
            // archive filter at all.
            int ao = (int)(ArchiveSearchOptions.Invalid == archivedOption ? ArchiveSearchOptions.NotArchived : archivedOption);
            if ( (int)ArchiveSearchOptions.Both > ao )
            {
                string dtToStr = DateTime.Now.ToString( "yyyy-MM-dd" );
                if ( ao == (int)ArchiveSearchOptions.NotArchived )
                {
                    // An object counts as not archived when today is strictly after
                    // ArchivedBeforeDate and strictly before ArchivedAfterDate. A NULL bound is
                    // replaced by an extreme datetime, so that side is open.
                    sq.Append( " AND (\r\nCONVERT(DATETIME,'" + dtToStr + "',121) < ISNULL( IS_DataObjects.ArchivedAfterDate, CONVERT(DATETIME,'9999-12-31',121))\r\nAND\r\nCONVERT(DATETIME,'" + dtToStr + "',121) > ISNULL( IS_DataObjects.ArchivedBeforeDate, CONVERT(DATETIME,'1753-01-01',121))\r\n)\r\n" );
                }
                else
                {
                    // The opposite window: today is on or before ArchivedBeforeDate, or on or
                    // after ArchivedAfterDate. The same replacements for NULL bounds apply.
                    sq.Append( " AND(\r\nCONVERT(DATETIME,'" + dtToStr + "',121) <= ISNULL( IS_DataObjects.ArchivedBeforeDate, CONVERT(DATETIME,'1753-01-01',121))\r\nOR\r\nCONVERT(DATETIME,'" + dtToStr + "',121) >= ISNULL( IS_DataObjects.ArchivedAfterDate, CONVERT(DATETIME,'9999-12-31',121))\r\n)\r\n" );
                }
            }

            // ORDER BY is added only together with TOP. This also keeps sqlWithoutMaxDop usable as
            // a derived table below, because SQL Server rejects ORDER BY in a derived table
            // without TOP.
            if ( maxHits > 0 )
            {
                sq.Append( " ORDER BY IS_DataObjects.DateAdded DESC" );
            }


            string maxDegreeOfParallelismStr = String.Empty;

            // The MAXDOP hint is kept apart from the query body because an OPTION clause may only
            // end a whole statement. It could not appear inside the derived tables that reuse the
            // body.
            if ( this.MaxDegreeOfParallelism != null && this.MaxDegreeOfParallelism.HasValue == true )
            {
                maxDegreeOfParallelismStr = " OPTION ( MAXDOP " + this.MaxDegreeOfParallelism.Value + " )";
            }


            string sqlWithoutMaxDop = sq.ToString();
            string sql = sqlWithoutMaxDop + maxDegreeOfParallelismStr;

            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "sql = " + sql );
            }

            try
            {
                StringBuilder dataObjectsIds = new StringBuilder();
                // images is created inside the callback, so it stays null if the callback never
                // runs, and the populate steps below are then skipped.
                PrepareSqlUtil( sql, delegate( Se.AlteTec.Data.SqlUtil sqlUtil ) 
                {   
                    images = new DataObjectList();
                    while ( sqlUtil.Read() )
                    {
                        DataObject dataObject = ReadDataObject( sqlUtil, albumId );
                        images.Add( dataObject );
                        if ( Log.IsDebugEnabled )
                        {
                            dataObjectsIds.AppendFormat( "{0},", dataObject.Id );
                        }
                    }
                } );
                if ( Log.IsDebugEnabled )
                {
                    Log.Debug( "DataObjects found : " + dataObjectsIds );
                }

                // Categories are loaded with a single extra query rather than one query per
                // object.
                if ( populateCategories && images != null && images.Count > 0 )
                {
                    // The whole search runs again as derived table Y and is joined to the category
                    // links. Ordering by object id makes each object's rows arrive together.
                    string sqlCats = "select Y.DataObject_id, IS_Categories.Name, IS_Categories.Category_id from (" + sqlWithoutMaxDop +
                        ") AS Y \r\nINNER JOIN IS_DataObjectCategories ON IS_DataObjectCategories.DataObject_id = Y.DataObject_id\r\n" +
                        "INNER JOIN IS_Categories ON IS_Categories.Category_id = IS_DataObjectCategories.Category_id\r\n" +
                        "WHERE Y.DataObject_id = IS_DataObjectCategories.DataObject_id\r\n" +
                        "ORDER BY Y.DataObject_id" + maxDegreeOfParallelismStr;
                    PrepareSqlUtil( sqlCats, delegate( Se.AlteTec.Data.SqlUtil sqlUtil ) 
                    {
                        // Caches the current object and looks it up with GetDataObjectById only
                        // when the id changes. images[0] is safe to read here because the guard
                        // above requires at least one image.
                        DataObject dataObject = images[0];
                        while ( sqlUtil.Read() )
                        {
                            int dataObjectId = sqlUtil.GetInt( "DataObject_id" );
                            if ( dataObjectId != dataObject.Id )
                            {
                                dataObject = images.GetDataObjectById( dataObjectId );
                            }
                            // Rows whose object is not in the list are skipped.
                            if ( dataObject != null )
                            {
                                dataObject.NoneAutoPopulatedCategories.Add( new Category( sqlUtil.GetString( "Name" ), sqlUtil.GetInt( "Category_id" ) ) );
                            }
                        }
                    } );
                }

                if ( populateMetadata && images != null && images.Count > 0 )
                {
                    // Metadata comes from the definitions linked to each object's album and is
                    // joined to the object's own values. The WHERE clause keeps only rows where a
                    // value link exists for the object. The alt-text flags default to false when
                    // they are NULL.
                    string sqlMetaData = @"SELECT Y.DataObject_id, IS_MetaData.MetaData_Id, IS_MetaData.MetaData, IS_MetaData.Description,
						IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, IS_MetaData.MetaDataTypeId, 
						ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue,'') As MetaDataValue, IS_MetaDataLinkDataObjects.Language, IS_MetaData.IptcKey_id, 
						isnull( IS_MetaDataLinkAlbums.UseAsAltText, CAST( 0 as bit ) ) as UseAsAlbumAltText, 
						isnull( IS_MetaData.UseAsAltText, CAST( 0 as bit ) ) as UseAsSystemAltText 
						FROM ( " + sqlWithoutMaxDop + @") AS Y 
						INNER JOIN IS_MetaDataLinkAlbums ON Y.Album_id = IS_MetaDataLinkAlbums.Album_id 
						INNER JOIN IS_MetaData ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id 
						LEFT OUTER JOIN IS_MetaDataLinkDataObjects ON IS_MetaDataLinkDataObjects.[MetaData_id] = IS_MetaData.[MetaData_id] 
							AND IS_MetaDataLinkDataObjects.[DataObject_id] = Y.DataObject_id 
						WHERE Y.DataObject_id = IS_MetaDataLinkDataObjects.DataObject_id
						ORDER BY Y.[DataObject_id]" + maxDegreeOfParallelismStr;

                    PrepareSqlUtil( sqlMetaData, delegate( Se.AlteTec.Data.SqlUtil sqlUtil )
                    {
                        DataObject dataObject = null;
                        MetaData lastMetaData = null;
                        while ( sqlUtil.Read() )
                        {
                            int dataObjectId = sqlUtil.GetInt32( "DataObject_id" );
                            if ( dataObject == null || dataObject.Id != dataObjectId )
                            {
                                dataObject = images.GetDataObjectById( dataObjectId );
                            }
                            if ( dataObject != null )
                            {
                                int metaDataId = sqlUtil.GetInt32( "MetaData_Id" );
                                // A row continues the previous MetaData only when it comes right
                                // after it with the same object id and metadata id, and then it
                                // adds that row's language value. Example: rows for object 5 and
                                // metadata 9 in '' and then 'en' give one MetaData holding two
                                // language values.
                                if ( lastMetaData != null && lastMetaData.MetaDataId == metaDataId && lastMetaData.DataObjectId == dataObjectId )
                                {
                                    lastMetaData[sqlUtil.GetString( "Language" )] = sqlUtil.GetString( "MetaDataValue" );
                                }
                                else
                                {
                                    // Any other row starts a new MetaData, which is added to the
                                    // object right away. Later rows in other languages are then
                                    // added to the same instance.
                                    lastMetaData = new MetaData( metaDataId, dataObjectId, sqlUtil.GetString( "MetaData" ), sqlUtil.GetString( "Description" ), sqlUtil.GetBit( "MustBeEntered" ), sqlUtil.GetBit( "DefaultShow" ), sqlUtil.GetInt32( "MetaDataTypeId" ) )
                                    {
                                        IptcKeyID = sqlUtil.GetInt32( "IptcKey_id", 0 ),
                                        UseAsSystemAltText = sqlUtil.GetBit( "UseAsSystemAltText" ),
                                        UseAsAltText = sqlUtil.GetBit( "UseAsAlbumAltText" ),
                                    };
                                    lastMetaData[sqlUtil.GetString( "Language" )] = sqlUtil.GetString( "MetaDataValue" );
                                    dataObject.NoneAutoPopulatedMetaData.Add( lastMetaData );
                                }
                            }
                        }
                    } );
                }

            }
            catch ( Exception ex )
            {
                // Failures from the main query or the populate queries are logged and then
                // rethrown unchanged.
                ErrorHandler.Log( ex );
                throw;
            }

            // The result can be null: after a failed album condition, when no added-by user
            // matches, or when the callback never ran.
            return images;
        }


        /// <summary>
        /// Determines whether this dataObject should be returned when searching for dataObjects in specific album
        /// </summary>
        /// <param name="dataObject">Data object to check</param>
        /// <param name="albumId">albumId to search in</param>
        /// <returns>
        /// 	<c>true</c> if the data object is in the album otherwise, <c>false</c>.
        /// </returns>
        private bool IsInAlbum( DataObject dataObject, int albumId )
        {
            // Album id 0 stands for a search over all albums, so every object qualifies.
            if ( albumId == 0 ) return true;

            if ( dataObject.AlbumId == albumId ) return true;

            // Negative ids, such as the no-album search, only match through the direct equality
            // check above.
            if ( albumId < 0 ) return false;

            Album searchAlbum = RootAlbum.GetIndexedAlbum( albumId );
            if ( searchAlbum == null )
            {
                Log.Error( "Unable to find album with id " + albumId + " in RootAlbum.GetIndexedAlbum" );
                return false;
            }

            Album album = dataObject.Album;
            if ( album == null )
            {
                Log.Error( "Unable to get album with id " + dataObject.AlbumId + " in RootAlbum.GetIndexedAlbum" );
                return false;
            }

            // Uses strict nested-set containment, so only albums below the search album qualify.
            // The search album itself was already accepted by the id check. Example: a search
            // album with bounds 2 and 9 contains an album with bounds 4 and 5.
            return searchAlbum.Left < album.Left && searchAlbum.Right > album.Right;
        }

    }
}
