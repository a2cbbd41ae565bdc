-- Sets the rights of a user on an album (EffectiveAlbumRights bits).
IF OBJECT_ID('spAddImageStoreUser') IS NOT NULL
	DROP PROCEDURE spAddImageStoreUser
GO
CREATE PROCEDURE spAddImageStoreUser
	@AlbumID int,
	@UserID int,
	@Rights int,
	@HighBandwidth tinyint = 0
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ImageStoreUsers WHERE Album_id = @AlbumID AND User_id = @UserID)
	UPDATE IS_ImageStoreUsers SET Rights = @Rights, HighBandwidth = @HighBandwidth WHERE Album_id = @AlbumID AND User_id = @UserID
ELSE
	INSERT INTO IS_ImageStoreUsers (Album_id, User_id, Rights, HighBandwidth) VALUES (@AlbumID, @UserID, @Rights, @HighBandwidth)
GO
