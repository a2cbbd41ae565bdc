-- Removes the metadata fields of an album (before spAddMetaDataForAlbum adds the new set).
IF OBJECT_ID('spDeleteMetaDataForAlbum') IS NOT NULL
	DROP PROCEDURE spDeleteMetaDataForAlbum
GO
CREATE PROCEDURE spDeleteMetaDataForAlbum
	@AlbumId int
AS
SET NOCOUNT ON;
DELETE FROM IS_MetaDataLinkAlbums WHERE Album_id = @AlbumId
GO
