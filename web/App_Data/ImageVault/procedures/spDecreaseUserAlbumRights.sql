-- Keeps only the rights in @rights (the caller passes the inverse of the rights to take away).
IF OBJECT_ID('spDecreaseUserAlbumRights') IS NOT NULL
	DROP PROCEDURE spDecreaseUserAlbumRights
GO
CREATE PROCEDURE spDecreaseUserAlbumRights
	@user_id int,
	@album_id int,
	@rights int
AS
SET NOCOUNT ON;
UPDATE IS_ImageStoreUsers SET Rights = Rights & @rights WHERE Album_id = @album_id AND User_id = @user_id
GO
