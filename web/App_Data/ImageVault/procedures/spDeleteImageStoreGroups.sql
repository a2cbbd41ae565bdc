-- Removes the rights of all groups on an album.
IF OBJECT_ID('spDeleteImageStoreGroups') IS NOT NULL
	DROP PROCEDURE spDeleteImageStoreGroups
GO
CREATE PROCEDURE spDeleteImageStoreGroups
	@AlbumID int
AS
SET NOCOUNT ON;
DELETE FROM IS_ImageStoreGroups WHERE Album_id = @AlbumID
GO
