-- Adds rights (EffectiveAlbumRights bits) to those a user has on an album.
IF OBJECT_ID('spIncreaseUserAlbumRights') IS NOT NULL
	DROP PROCEDURE spIncreaseUserAlbumRights
GO
CREATE PROCEDURE spIncreaseUserAlbumRights
	@user_id int,
	@album_id int,
	@rights int
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ImageStoreUsers WHERE Album_id = @album_id AND User_id = @user_id)
	UPDATE IS_ImageStoreUsers SET Rights = Rights | @rights WHERE Album_id = @album_id AND User_id = @user_id
ELSE
	INSERT INTO IS_ImageStoreUsers (Album_id, User_id, Rights, HighBandwidth) VALUES (@album_id, @user_id, @rights, 0)
GO
