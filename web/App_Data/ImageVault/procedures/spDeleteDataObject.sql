-- Deletes a file and what belongs to it (the caller deletes the files on disk).
IF OBJECT_ID('spDeleteDataObject') IS NOT NULL
	DROP PROCEDURE spDeleteDataObject
GO
CREATE PROCEDURE spDeleteDataObject
	@DataObjectID int
AS
SET NOCOUNT ON;
DELETE FROM IS_MetaDataLinkDataObjects WHERE DataObject_id = @DataObjectID
DELETE FROM IS_DataObjectCategories WHERE DataObject_id = @DataObjectID
DELETE FROM IS_IptcValues WHERE DataObject_id = @DataObjectID
DELETE FROM IS_ConvertedDataObjects WHERE DataObject_id = @DataObjectID
DELETE FROM IS_DataObjectHistories WHERE DataObject_id = @DataObjectID
DELETE FROM IS_FormatInformations WHERE DataObject_id = @DataObjectID
DELETE FROM IS_ImageListImages WHERE DataObjectId = @DataObjectID
DELETE FROM IS_DataObjects WHERE DataObject_id = @DataObjectID
GO
