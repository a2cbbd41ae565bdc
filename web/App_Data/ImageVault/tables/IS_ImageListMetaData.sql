-- The metadata fields an image list shows.
IF OBJECT_ID('IS_ImageListMetaData') IS NULL
CREATE TABLE IS_ImageListMetaData (
	ImageListId int NOT NULL,
	MetaDataId int NOT NULL
)
GO
