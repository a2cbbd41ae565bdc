using System;
using System.Collections.Generic;
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec.Data;

namespace ImageStoreNET.Classes.Data
{
    public partial class DataFactory
    {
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
                CategoryList categories = _categories;
                if ( categories == null )
                {
                    lock ( _categoriesLock )
                    {
                        if ( _categories == null )
                        {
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
                MetaDataList metaData = _metaData;
                if ( metaData == null )
                {
                    lock ( _metaDataLock )
                    {
                        if ( _metaData == null )
                        {
                            MetaDataList list = new MetaDataList();
                            string sql = @"SELECT MetaData_id, MetaData, Description, MustBeEntered, DefaultShow, MetaDataTypeId, IptcKey_id, 
	ISNULL(UseAsAltText, CAST(0 AS bit)) AS UseAsAltText 
	FROM IS_MetaData ORDER BY MetaData_id";
                            try
                            {
                                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                                {
                                    while ( sqlUtil.Read() )
                                    {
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
                if ( _metaDataTypeList == null )
                {
                    MetaDataTypeList list = new MetaDataTypeList();
                    list.Add( new MetaDataType( (int)MetaDataTypes.Text, "/ImageStoreEPi/MetaDataTypes/Text", 0, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Text, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.Date, "/ImageStoreEPi/MetaDataTypes/Date", 0, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.CreatedDate, "/ImageStoreEPi/MetaDataTypes/CreatedDate", 1, MustBeEnteredRules.ForceDisabled, MetaDataTypeValueTypes.Date, true ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.ArchivedBefore, "/ImageStoreEPi/MetaDataTypes/ArchivedBefore", 1, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
                    list.Add( new MetaDataType( (int)MetaDataTypes.ArchivedAfter, "/ImageStoreEPi/MetaDataTypes/ArchivedAfter", 1, MustBeEnteredRules.Default, MetaDataTypeValueTypes.Date, false ) );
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
        }

        /// <summary>
        /// Adds the metadata fields of an album (with the album's must be entered and alt text choices) to metaData
        /// </summary>
        public bool GetMetaDataForAlbum( int albumId, MetaDataList metaData )
        {
            string sql = @"SELECT IS_MetaData.MetaData_id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, 
	IS_MetaData.MetaDataTypeId, IS_MetaData.IptcKey_id, ISNULL(IS_MetaData.UseAsAltText, CAST(0 AS bit)) AS UseAsSystemAltText, 
	CAST(IS_MetaDataLinkAlbums.MustBeEntered AS int) AS AlbumMustBeEntered, ISNULL(IS_MetaDataLinkAlbums.UseAsAltText, CAST(0 AS bit)) AS UseAsAlbumAltText 
	FROM IS_MetaDataLinkAlbums INNER JOIN IS_MetaData ON IS_MetaData.MetaData_id = IS_MetaDataLinkAlbums.MetaData_id 
	WHERE IS_MetaDataLinkAlbums.Album_id = " + albumId + @" 
	ORDER BY IS_MetaData.MetaData_id";
            try
            {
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
        /// Reads the metadata of a data object into obj.MetaData: every field it has a value in when getAllMetaDataForTheObject,
        /// otherwise the fields of its album (with the values it has), a value per language
        /// </summary>
        public bool PopulateMetaData( DataObject obj, bool getAllMetaDataForTheObject )
        {
            string sql;
            if ( getAllMetaDataForTheObject )
            {
                sql = @"SELECT IS_MetaData.MetaData_id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, 
	IS_MetaData.MetaDataTypeId, IS_MetaData.IptcKey_id, ISNULL(IS_MetaData.UseAsAltText, CAST(0 AS bit)) AS UseAsSystemAltText, 
	CAST(ISNULL(IS_MetaDataLinkAlbums.MustBeEntered, 0) AS int) AS AlbumMustBeEntered, ISNULL(IS_MetaDataLinkAlbums.UseAsAltText, CAST(0 AS bit)) AS UseAsAlbumAltText, 
	ISNULL(IS_MetaDataLinkDataObjects.Language, '') AS Language, ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue, '') AS MetaDataValue 
	FROM IS_MetaDataLinkDataObjects 
	INNER JOIN IS_MetaData ON IS_MetaData.MetaData_id = IS_MetaDataLinkDataObjects.MetaData_id 
	INNER JOIN IS_DataObjects ON IS_DataObjects.DataObject_id = IS_MetaDataLinkDataObjects.DataObject_id 
	LEFT OUTER JOIN IS_MetaDataLinkAlbums ON IS_MetaDataLinkAlbums.MetaData_id = IS_MetaData.MetaData_id AND IS_MetaDataLinkAlbums.Album_id = IS_DataObjects.Album_id 
	WHERE IS_MetaDataLinkDataObjects.DataObject_id = " + obj.Id + @" 
	ORDER BY IS_MetaData.MetaData_id, Language";
            }
            else
            {
                sql = @"SELECT IS_MetaData.MetaData_id, IS_MetaData.MetaData, IS_MetaData.Description, IS_MetaData.MustBeEntered, IS_MetaData.DefaultShow, 
	IS_MetaData.MetaDataTypeId, IS_MetaData.IptcKey_id, ISNULL(IS_MetaData.UseAsAltText, CAST(0 AS bit)) AS UseAsSystemAltText, 
	CAST(IS_MetaDataLinkAlbums.MustBeEntered AS int) AS AlbumMustBeEntered, ISNULL(IS_MetaDataLinkAlbums.UseAsAltText, CAST(0 AS bit)) AS UseAsAlbumAltText, 
	ISNULL(IS_MetaDataLinkDataObjects.Language, '') AS Language, ISNULL(IS_MetaDataLinkDataObjects.MetaDataValue, '') AS MetaDataValue 
	FROM IS_DataObjects 
	INNER JOIN IS_MetaDataLinkAlbums ON IS_MetaDataLinkAlbums.Album_id = IS_DataObjects.Album_id 
	INNER JOIN IS_MetaData ON IS_MetaData.MetaData_id = IS_MetaDataLinkAlbums.MetaData_id 
	LEFT OUTER JOIN IS_MetaDataLinkDataObjects ON IS_MetaDataLinkDataObjects.MetaData_id = IS_MetaData.MetaData_id AND IS_MetaDataLinkDataObjects.DataObject_id = IS_DataObjects.DataObject_id 
	WHERE IS_DataObjects.DataObject_id = " + obj.Id + @" 
	ORDER BY IS_MetaData.MetaData_id, Language";
            }

            MetaDataList list = new MetaDataList();
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    MetaData lastMetaData = null;
                    while ( sqlUtil.Read() )
                    {
                        int metaDataId = sqlUtil.GetInt32( "MetaData_id" );
                        if ( lastMetaData == null || lastMetaData.MetaDataId != metaDataId )
                        {
                            lastMetaData = new MetaData( metaDataId, obj.Id, sqlUtil.GetString( "MetaData" ), sqlUtil.GetString( "Description" ),
                                sqlUtil.GetBit( "MustBeEntered" ), sqlUtil.GetBit( "DefaultShow" ), sqlUtil.GetInt32( "MetaDataTypeId" ) )
                            {
                                IptcKeyID = sqlUtil.GetInt32( "IptcKey_id", 0 ),
                                UseAsSystemAltText = sqlUtil.GetBit( "UseAsSystemAltText" ),
                                UseAsAltText = sqlUtil.GetBit( "UseAsAlbumAltText" ),
                                AlbumMustBeEntered = sqlUtil.GetInt32( "AlbumMustBeEntered" ) > 0
                            };
                            list.Add( lastMetaData );
                        }
                        lastMetaData[sqlUtil.GetString( "Language" )] = sqlUtil.GetString( "MetaDataValue" );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            obj.MetaData = list;
            return true;
        }

        /// <summary>
        /// Reads the categories of a data object into obj.Categories
        /// </summary>
        public bool PopulateCategories( DataObject obj )
        {
            string sql = @"SELECT IS_Categories.Category_id, IS_Categories.Name 
	FROM IS_DataObjectCategories INNER JOIN IS_Categories ON IS_Categories.Category_id = IS_DataObjectCategories.Category_id 
	WHERE IS_DataObjectCategories.DataObject_id = " + obj.Id + @" 
	ORDER BY IS_Categories.Name";
            CategoryList list = new CategoryList();
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        list.Add( new Category( sqlUtil.GetString( "Name" ), sqlUtil.GetInt32( "Category_id" ) ) );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                return false;
            }
            obj.Categories = list;
            return true;
        }

        /// <summary>
        /// Reads the IPTC values stored for an image into image.IptcData (replacing what it held)
        /// </summary>
        public void GetIptcData( DataObject image )
        {
            string sql = @"SELECT IS_IptcValues.IptcKey_id, IS_IptcKeys.Name, IS_IptcValues.IptcValue 
	FROM IS_IptcValues INNER JOIN IS_IptcKeys ON IS_IptcKeys.IptcKey_id = IS_IptcValues.IptcKey_id 
	WHERE IS_IptcValues.DataObject_id = " + image.Id + @" 
	ORDER BY IS_IptcKeys.Name";
            List<IptcValue> values = new List<IptcValue>();
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
                        values.Add( new IptcValue( sqlUtil.GetInt32( "IptcKey_id" ), sqlUtil.GetString( "Name" ), sqlUtil.GetString( "IptcValue" ) ) );
                    }
                } );
            }
            catch ( Exception ex )
            {
                ErrorHandler.Log( ex );
                throw;
            }

            IptcValueList iptcData = image.IptcData;
            iptcData.Clear();
            foreach ( IptcValue value in values )
            {
                iptcData.Add( value );
            }
        }

        /// <summary>
        /// Fills metaDataTypes with the kinds a metadata field (metaDataId, 0 for a new one) may have: a kind that
        /// allows only so many fields is left out once other fields use it up
        /// </summary>
        public bool GetAvaliableMetaDataTypes( MetaDataTypeList metaDataTypes, int metaDataId )
        {
            Dictionary<int, int> used = new Dictionary<int, int>();
            string sql = "SELECT MetaDataTypeId, COUNT(*) AS NrOfMetaData FROM IS_MetaData WHERE MetaData_id <> " + metaDataId + " GROUP BY MetaDataTypeId";
            try
            {
                PrepareSqlUtil( sql, delegate( SqlUtil sqlUtil )
                {
                    while ( sqlUtil.Read() )
                    {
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
                if ( metaDataType.MaxNrOfMetaData > 0 && used.TryGetValue( metaDataType.MetaDataTypeId, out count ) && count >= metaDataType.MaxNrOfMetaData )
                {
                    continue;
                }
                metaDataTypes.Add( metaDataType );
            }
            return true;
        }
    }
}
