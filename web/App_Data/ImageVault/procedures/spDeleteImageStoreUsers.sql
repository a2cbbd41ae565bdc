-- Removes the rights of all users on an album.
IF OBJECT_ID('spDeleteImageStoreUsers') IS NOT NULL
	DROP PROCEDURE spDeleteImageStoreUsers
GO
CREATE PROCEDURE spDeleteImageStoreUsers
	@AlbumID int
AS
SET NOCOUNT ON;
DELETE FROM IS_ImageStoreUsers WHERE Album_id = @AlbumID
GO
