-- Sets the rights of a group on an album (EffectiveAlbumRights bits).
IF OBJECT_ID('spAddImageStoreGroup') IS NOT NULL
	DROP PROCEDURE spAddImageStoreGroup
GO
CREATE PROCEDURE spAddImageStoreGroup
	@AlbumID int,
	@GroupID int,
	@Rights int,
	@HighBandwidth tinyint = 0
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ImageStoreGroups WHERE Album_id = @AlbumID AND Group_id = @GroupID)
	UPDATE IS_ImageStoreGroups SET Rights = @Rights, HighBandwidth = @HighBandwidth WHERE Album_id = @AlbumID AND Group_id = @GroupID
ELSE
	INSERT INTO IS_ImageStoreGroups (Album_id, Group_id, Rights, HighBandwidth) VALUES (@AlbumID, @GroupID, @Rights, @HighBandwidth)
GO
