/*
 * Reads the definitions of metadata from the database: categories, metadata fields, their kinds,
 * IPTC field names and the fields linked to an album. Categories and MetaData are read on first
 * use under their own locks and kept until set to null, which makes the next read query again.
 * MetaDataTypeList is built in code rather than queried. The other members query on every call
 * and, except IptcKeys, add to a list the caller passes in. All queries run through PrepareSqlUtil
 * with a delegate that reads the rows.
 */
using System;
using System.Collections.Generic;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
        /// <summary>
        /// Guards only the filling and replacing of _categories; reads that find a list already
        /// cached take no lock.
        /// </summary>
        private readonly object _categoriesLock = new object();
        private CategoryList _categories;
        private readonly object _metaDataLock = new object();
        private MetaDataList _metaData;
        private MetaDataTypeList _metaDataTypeList;

        /// <summary>
        /// All categories by name, read once and kept (set to null to read them again)
        /// </summary>
        public CategoryList Categories
        {
            get
            {
                // Reading the field once into a local means a setter clearing it between the check
                // and the return cannot make this getter return null.
                CategoryList categories = _categories;
                if ( categories == null )
                {
                    lock ( _categoriesLock )
                    {
                        // Checked again because another thread may have filled the list while this
                        // one waited for the lock.
                        if ( _categories == null )
                        {
                            // Rows go into a local list that is stored only once the query has
                            // finished, so no other reader sees a half-filled list.
                            CategoryList list = new CategoryList();
                            try
                            {
                                PrepareSqlUtil( "SELECT Category_id, Name FROM IS_Categories ORDER BY Name", delegate( SqlUtil sqlUtil )
                                {
                                    while ( sqlUtil.Read() )
                                    {
                                        list.Add( new Category( sqlUtil.GetString( "Name" ), sqlUtil.GetInt32( "Category_id" ) ) );
                                    }
                                } );
                            }
                            catch ( Exception ex )
                            {
                                // The exception is rethrown after logging and _categories stays
                                // null, so the next read queries again.
                                ErrorHandler.Log( ex );
                                throw;
                            }
                            _categories = list;
                        }
                        categories = _categories;
                    }
                }
                return categories;
            }
            set
            {
                lock ( _categoriesLock )
                {
                    // Storing null, as UpdateCategory and DeleteCategory do, makes the next read
                    // query the database again.
                    _categories = value;
                }
            }
        }

        /// <summary>
        /// All metadata fields, read once and kept (set to null to read them again)
        /// </summary>
        public MetaDataList MetaData
        {
            get
            {
                // Uses the same read-once, lock and check-again pattern as Categories.
                MetaDataList metaData = _metaData;
                if ( metaData == null )
                {
                    lock ( _metaDataLock )
                    {
                        if ( _metaData == null )
                        {
                            MetaDataList list = new MetaDataList();
                            // ISNULL turns a NULL UseAsAltText into a false bit, so GetBit always
                            // gets a value.
                            string sql = @"SELECT MetaData_id, MetaData, Description, MustBeEntered, DefaultShow, MetaDataTypeId, IptcKey_id, 
	ISNULL(UseAsAltText, CAST(0 AS bit)) AS UseAsAltText 
	FROM IS_MetaData ORDER BY MetaData_id";
                            try
                            {
                                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                                {
                                    while ( sqlUtil.Read() )
                                    {
                                        // The two false arguments fill the album-level
                                        // must-be-entered and album alt-text choices, which have
                                        // no meaning outside an album. IptcKey_id is read as 0
                                        // when the column gives no value.
                                        list.Add( new MetaData( sqlUtil.GetInt32( "MetaData_id" ), sqlUtil.GetString( "MetaData" ), sqlUtil.GetString( "Description" ),
                                            sqlUtil.GetBit( "MustBeEntered" ), false, false, sqlUtil.GetBit( "UseAsAltText" ), sqlUtil.GetBit( "DefaultShow" ),
                                            sqlUtil.GetInt32( "MetaDataTypeId" ), sqlUtil.GetInt32( "IptcKey_id", 0 ) ) );
                                    }
                                } );
                            }
                            catch ( Exception ex )
                            {
                                ErrorHandler.Log( ex );
                                throw;
                            }
                            _metaData = list;
                        }
                        metaData = _metaData;
                    }
                }
                return metaData;
            }
            set
            {
                lock ( _metaDataLock )
                {
                    // Storing null, as UpdateMetaData and DeleteMetaData do, makes the next read
                    // query again.
                    _metaData = value;
                }
            }
        }

        /// <summary>
        /// The kinds of metadata fields (MetaDataTypes, and 6 for long text)
        /// </summary>
        public MetaDataTypeList MetaDataTypeList
        {
            get
            {
                // The list is built without a lock; every build produces the same six entries.
                if ( _metaDataTypeList == null )
                {
                    MetaDataTypeList list = new MetaDataTypeList();
                    list.Add( new MetaDataType( (int)MetaDataTypes.Text, "/ImageStoreEPi/MetaDataTypes/Text", 0, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Text, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.Date, "/ImageStoreEPi/MetaDataTypes/Date", 0, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.CreatedDate, "/ImageStoreEPi/MetaDataTypes/CreatedDate", 1, MustBeEnteredRules.ForceDisabled, MetaDataTypeValueTypes.Date, true ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.ArchivedBefore, "/ImageStoreEPi/MetaDataTypes/ArchivedBefore", 1, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.ArchivedAfter, "/ImageStoreEPi/MetaDataTypes/ArchivedAfter", 1, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
                    // The long-text kind is added with the literal id 6 rather than a
                    // MetaDataTypes member.
                    list.Add( new MetaDataType( 6, "/ImageStoreEPi/MetaDataTypes/LongText", 0, MustBeEnteredRules.Default, MetaDataTypeValueTypes.LongText, false ) );
                    _metaDataTypeList = list;
                }
                return _metaDataTypeList;
            }
        }

        /// <summary>
        /// All IPTC field names met so far (files add them as they bring them)
        /// </summary>
        public IptcKeyList IptcKeys
        {
            get
            {
                // Not cached, so every read queries the database and returns a new list.
                IptcKeyList list = new IptcKeyList();
                try
                {
                    PrepareSqlUtil( "SELECT IptcKey_id, Name FROM IS_IptcKeys ORDER BY Name", delegate( SqlUtil sqlUtil )
                    {
                        while ( sqlUtil.Read() )
                        {
                            list.Add( new IptcKey( sqlUtil.GetInt32( "IptcKey_id" ), sqlUtil.GetString( "Name" ) ) );
                        }
                    } );
                }
                catch ( Exception ex )
                {
                    ErrorHandler.Log( ex );
                    throw;
                }
                return list;
            }
            // Values assigned to IptcKeys are ignored.
            set { }
        }

        /// <summary>
        /// Adds the metadata fields of an album (with the album's must be entered and alt text choices) to metaData
        /// </summary>
        public bool GetMetaDataForAlbum( int albumId, MetaDataList metaData )
        {
            // The inner join keeps only the fields linked to the album. AlbumMustBeEntered is cast
            // to int and later compared with > 0 to give a bool. The alt-text flags keep the
            // field's own setting and the album's setting apart.
            string sql = @"SELECT IS_MetaData.MetaData_id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, 
	IS_MetaData.MetaDataTypeId, IS_MetaData.IptcKey_id, ISNULL(IS_MetaData.UseAsAltText, CAST(0 AS bit)) AS UseAsSystemAltText, 
	CAST(IS_MetaDataLinkAlbums.MustBeEntered AS int) AS AlbumMustBeEntered, ISNULL(IS_MetaDataLinkAlbums.UseAsAltText, CAST(0 AS bit)) AS UseAsAlbumAltText 
	FROM IS_MetaDataLinkAlbums INNER JOIN IS_MetaData ON IS_MetaData.MetaData_id = IS_MetaDataLinkAlbums.MetaData_id 
	WHERE IS_MetaDataLinkAlbums.Album_id = " + albumId + @" 
	ORDER BY IS_MetaData.MetaData_id";
            try
            {
                // Rows are appended to the caller's list without clearing it. If a read fails
                // partway, the rows read so far stay in the list and false is returned.
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        metaData.Add( new MetaData( sqlUtil.GetInt32( "MetaData_id" ), sqlUtil.GetString( "MetaData" ), sqlUtil.GetString( "Description" ),
                            sqlUtil.GetBit( "MustBeEntered" ), sqlUtil.GetInt32( "AlbumMustBeEntered" ) > 0, sqlUtil.GetBit( "UseAsAlbumAltText" ),
                            sqlUtil.GetBit( "UseAsSystemAltText" ), sqlUtil.GetBit( "DefaultShow" ), sqlUtil.GetInt32( "MetaDataTypeId" ),
                            sqlUtil.GetInt32( "IptcKey_id", 0 ) ) );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills metaDataTypes with the kinds a metadata field (metaDataId, 0 for a new one) may have: a kind that
        /// allows only so many fields is left out once other fields use it up
        /// </summary>
        public bool GetAvaliableMetaDataTypes( MetaDataTypeList metaDataTypes, int metaDataId )
        {
            Dictionary<int, int> used = new Dictionary<int, int>();
            // Excluding the field being edited means its own current kind is not counted against
            // the limit. For example, take a kind with a limit of 1 that is used only by field 5.
            // Editing field 5 counts 0 uses, so the kind is offered. For a new field (id 0) the
            // count is 1, so the kind is left out.
            string sql = "SELECT MetaDataTypeId, COUNT(*) AS NrOfMetaData FROM IS_MetaData WHERE MetaData_id <> " + metaDataId + " GROUP BY MetaDataTypeId";
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        // GROUP BY gives one row per kind, so each key is written once.
                        used[sqlUtil.GetInt32( "MetaDataTypeId" )] = sqlUtil.GetInt32( "NrOfMetaData" );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }

            foreach ( MetaDataType metaDataType in MetaDataTypeList )
            {
                int count;
                // A MaxNrOfMetaData of 0 or less means no limit. A kind missing from used has no
                // other fields, so it is always offered.
                if ( metaDataType.MaxNrOfMetaData > 0 && used.TryGetValue( metaDataType.MetaDataTypeId, out count ) && count >= metaDataType.MaxNrOfMetaData )
                {
                    continue;
                }
                // Kinds are appended in MetaDataTypeList order to whatever the caller's list
                // already holds.
                metaDataTypes.Add( metaDataType );
            }
            return true;
        }
    }
}
