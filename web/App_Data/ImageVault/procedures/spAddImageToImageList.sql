-- Adds a file to an image list.
IF OBJECT_ID('spAddImageToImageList') IS NOT NULL
	DROP PROCEDURE spAddImageToImageList
GO
CREATE PROCEDURE spAddImageToImageList
	@ImageListId int,
	@DataObjectId int
AS
SET NOCOUNT ON;
INSERT INTO IS_ImageListImages (ImageListId, DataObjectId) VALUES (@ImageListId, @DataObjectId)
GO
