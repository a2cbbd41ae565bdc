-- The files of an image list (spAddImageToImageList).
IF OBJECT_ID('IS_ImageListImages') IS NULL
CREATE TABLE IS_ImageListImages (
	ImageListId int NOT NULL,
	DataObjectId int NOT NULL
)
GO
