-- The formats an image can be converted to in the image editor (GetSupportedImageFormats).
IF OBJECT_ID('IS_ImageFormats') IS NULL
CREATE TABLE IS_ImageFormats (
	ImageFormat varchar(50) NOT NULL PRIMARY KEY
)
GO
--BEGIN PostInstallation
-- Names that ConversionFormatTypeFactory.GetConversionFormatType reads.
IF NOT EXISTS (SELECT * FROM IS_ImageFormats)
BEGIN
	INSERT INTO IS_ImageFormats (ImageFormat) VALUES ('JPEG')
	INSERT INTO IS_ImageFormats (ImageFormat) VALUES ('GIF')
	INSERT INTO IS_ImageFormats (ImageFormat) VALUES ('PNG')
	INSERT INTO IS_ImageFormats (ImageFormat) VALUES ('TIFF')
END
GO
--END PostInstallation
