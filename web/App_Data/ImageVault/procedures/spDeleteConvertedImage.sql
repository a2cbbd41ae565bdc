-- Forgets the converted copy of a file in a conversion format; -1 for either id means all.
IF OBJECT_ID('spDeleteConvertedImage') IS NOT NULL
	DROP PROCEDURE spDeleteConvertedImage
GO
CREATE PROCEDURE spDeleteConvertedImage
	@imageId int,
	@conversionFormatId int,
	@path varchar(255) = NULL
AS
SET NOCOUNT ON;
DELETE FROM IS_ConvertedDataObjects
WHERE (DataObject_id = @imageId OR @imageId < 0)
	AND (ConversionFormatId = @conversionFormatId OR @conversionFormatId < 0)
GO
