-- Adds a group (by CMS name, added to IS_Groups when new) to an album's rights list, with no rights yet.
IF OBJECT_ID('spAddGroupToAlbum') IS NOT NULL
	DROP PROCEDURE spAddGroupToAlbum
GO
CREATE PROCEDURE spAddGroupToAlbum
	@AlbumID int,
	@GroupName nvarchar(255)
AS
SET NOCOUNT ON;
DECLARE @id int
SELECT @id = Group_id FROM IS_Groups WHERE ID = @GroupName
IF @id IS NULL
BEGIN
	INSERT INTO IS_Groups (ID) VALUES (@GroupName)
	SET @id = SCOPE_IDENTITY()
END
IF NOT EXISTS (SELECT * FROM IS_ImageStoreGroups WHERE Album_id = @AlbumID AND Group_id = @id)
	INSERT INTO IS_ImageStoreGroups (Album_id, Group_id, Rights, HighBandwidth) VALUES (@AlbumID, @id, 0, 0)
GO
