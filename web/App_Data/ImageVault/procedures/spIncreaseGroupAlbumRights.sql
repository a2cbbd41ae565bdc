-- Adds rights (EffectiveAlbumRights bits) to those a group has on an album.
IF OBJECT_ID('spIncreaseGroupAlbumRights') IS NOT NULL
	DROP PROCEDURE spIncreaseGroupAlbumRights
GO
CREATE PROCEDURE spIncreaseGroupAlbumRights
	@group_id int,
	@album_id int,
	@rights int
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ImageStoreGroups WHERE Album_id = @album_id AND Group_id = @group_id)
	UPDATE IS_ImageStoreGroups SET Rights = Rights | @rights WHERE Album_id = @album_id AND Group_id = @group_id
ELSE
	INSERT INTO IS_ImageStoreGroups (Album_id, Group_id, Rights, HighBandwidth) VALUES (@album_id, @group_id, @rights, 0)
GO
