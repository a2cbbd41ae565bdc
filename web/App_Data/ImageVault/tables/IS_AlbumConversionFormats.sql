-- The conversion formats chosen for an album (spUpdateAlbumConversionFormat).
IF OBJECT_ID('IS_AlbumConversionFormats') IS NULL
CREATE TABLE IS_AlbumConversionFormats (
	Album_id int NOT NULL,
	ConversionFormatId int NOT NULL,
	PRIMARY KEY (Album_id, ConversionFormatId)
)
GO
