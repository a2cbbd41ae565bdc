-- Adds a user (by CMS name, added to IS_Users when new) to an album's rights list, with no rights yet.
IF OBJECT_ID('spAddUserToAlbum') IS NOT NULL
	DROP PROCEDURE spAddUserToAlbum
GO
CREATE PROCEDURE spAddUserToAlbum
	@AlbumID int,
	@UserName nvarchar(255)
AS
SET NOCOUNT ON;
DECLARE @id int
SELECT @id = User_id FROM IS_Users WHERE ID = @UserName
IF @id IS NULL
BEGIN
	INSERT INTO IS_Users (ID) VALUES (@UserName)
	SET @id = SCOPE_IDENTITY()
END
IF NOT EXISTS (SELECT * FROM IS_ImageStoreUsers WHERE Album_id = @AlbumID AND User_id = @id)
	INSERT INTO IS_ImageStoreUsers (Album_id, User_id, Rights, HighBandwidth) VALUES (@AlbumID, @id, 0, 0)
GO
