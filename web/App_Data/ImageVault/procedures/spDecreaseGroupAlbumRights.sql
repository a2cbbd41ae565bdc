-- Keeps only the rights in @rights (the caller passes the inverse of the rights to take away).
IF OBJECT_ID('spDecreaseGroupAlbumRights') IS NOT NULL
	DROP PROCEDURE spDecreaseGroupAlbumRights
GO
CREATE PROCEDURE spDecreaseGroupAlbumRights
	@group_id int,
	@album_id int,
	@rights int
AS
SET NOCOUNT ON;
UPDATE IS_ImageStoreGroups SET Rights = Rights & @rights WHERE Album_id = @album_id AND Group_id = @group_id
GO
