-- Records the converted copy of a file in a conversion format.
IF OBJECT_ID('spAddConvertedImage') IS NOT NULL
	DROP PROCEDURE spAddConvertedImage
GO
CREATE PROCEDURE spAddConvertedImage
	@imageId int,
	@conversionFormatId int,
	@path varchar(255)
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ConvertedDataObjects WHERE DataObject_id = @imageId AND ConversionFormatId = @conversionFormatId)
	UPDATE IS_ConvertedDataObjects SET Path = @path, Changed = 0
	WHERE DataObject_id = @imageId AND ConversionFormatId = @conversionFormatId
ELSE
	INSERT INTO IS_ConvertedDataObjects (DataObject_id, ConversionFormatId, Path, Changed)
	VALUES (@imageId, @conversionFormatId, @path, 0)
GO
