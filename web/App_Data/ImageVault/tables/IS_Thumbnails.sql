-- Thumbnail files (spUpdateThumbnail; IS_DataObjects.SmallThumbnail_id and LargeThumbnail_id point here).
IF OBJECT_ID('IS_Thumbnails') IS NULL
CREATE TABLE IS_Thumbnails (
	Thumbnail_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Path varchar(255) NULL,
	Type_id int NOT NULL
)
GO
