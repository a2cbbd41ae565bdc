-- Adds a metadata field to an album.
IF OBJECT_ID('spAddMetaDataForAlbum') IS NOT NULL
	DROP PROCEDURE spAddMetaDataForAlbum
GO
CREATE PROCEDURE spAddMetaDataForAlbum
	@AlbumId int,
	@MetaDataId int,
	@MustBeEntered tinyint = 0,
	@UseAsAltText bit = 0
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_MetaDataLinkAlbums WHERE Album_id = @AlbumId AND MetaData_id = @MetaDataId)
	UPDATE IS_MetaDataLinkAlbums SET MustBeEntered = @MustBeEntered, UseAsAltText = @UseAsAltText
	WHERE Album_id = @AlbumId AND MetaData_id = @MetaDataId
ELSE
	INSERT INTO IS_MetaDataLinkAlbums (Album_id, MetaData_id, MustBeEntered, UseAsAltText)
	VALUES (@AlbumId, @MetaDataId, @MustBeEntered, @UseAsAltText)
GO
