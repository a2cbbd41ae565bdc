-- Sets a metadata value of a file (per @Language, '' for all). The values of the archive metadata
-- (types 4 and 5, dates as yyyy-MM-dd) are also kept as the file's ArchivedBeforeDate/ArchivedAfterDate.
IF OBJECT_ID('spAddMetaDataForDataObjects') IS NOT NULL
	DROP PROCEDURE spAddMetaDataForDataObjects
GO
CREATE PROCEDURE spAddMetaDataForDataObjects
	@DataObject_id int,
	@MetaData_id int,
	@MetaDataValue nvarchar(max) = NULL,
	@Language nvarchar(10) = ''
AS
SET NOCOUNT ON;
DECLARE @type int, @date datetime

IF @Language IS NULL
	SET @Language = ''
IF EXISTS (SELECT * FROM IS_MetaDataLinkDataObjects WHERE DataObject_id = @DataObject_id AND MetaData_id = @MetaData_id AND Language = @Language)
	UPDATE IS_MetaDataLinkDataObjects SET MetaDataValue = @MetaDataValue
	WHERE DataObject_id = @DataObject_id AND MetaData_id = @MetaData_id AND Language = @Language
ELSE
	INSERT INTO IS_MetaDataLinkDataObjects (DataObject_id, MetaData_id, Language, MetaDataValue)
	VALUES (@DataObject_id, @MetaData_id, @Language, @MetaDataValue)

SELECT @type = MetaDataTypeId FROM IS_MetaData WHERE MetaData_id = @MetaData_id
IF @type = 4 OR @type = 5
BEGIN
	SET @date = NULL
	IF ISDATE(@MetaDataValue) = 1
		SET @date = CONVERT(datetime, @MetaDataValue, 121)
	IF @type = 4
		UPDATE IS_DataObjects SET ArchivedBeforeDate = @date WHERE DataObject_id = @DataObject_id
	ELSE
		UPDATE IS_DataObjects SET ArchivedAfterDate = @date WHERE DataObject_id = @DataObject_id
END
GO
