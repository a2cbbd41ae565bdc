-- Moves a file to an album (NULL: the upload album).
IF OBJECT_ID('spUpdateDataObject') IS NOT NULL
	DROP PROCEDURE spUpdateDataObject
GO
CREATE PROCEDURE spUpdateDataObject
	@DataObjectID int,
	@AlbumID int = NULL
AS
SET NOCOUNT ON;
UPDATE IS_DataObjects SET Album_id = @AlbumID WHERE DataObject_id = @DataObjectID
GO
