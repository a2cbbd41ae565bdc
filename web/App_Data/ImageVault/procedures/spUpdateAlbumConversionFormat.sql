-- Chooses (@Enabled 1) or drops (0) a conversion format for an album.
IF OBJECT_ID('spUpdateAlbumConversionFormat') IS NOT NULL
	DROP PROCEDURE spUpdateAlbumConversionFormat
GO
CREATE PROCEDURE spUpdateAlbumConversionFormat
	@Album_id int,
	@ConversionFormatId int,
	@Enabled int
AS
SET NOCOUNT ON;
IF @Enabled = 0
	DELETE FROM IS_AlbumConversionFormats WHERE Album_id = @Album_id AND ConversionFormatId = @ConversionFormatId
ELSE IF NOT EXISTS (SELECT * FROM IS_AlbumConversionFormats WHERE Album_id = @Album_id AND ConversionFormatId = @ConversionFormatId)
	INSERT INTO IS_AlbumConversionFormats (Album_id, ConversionFormatId) VALUES (@Album_id, @ConversionFormatId)
GO
