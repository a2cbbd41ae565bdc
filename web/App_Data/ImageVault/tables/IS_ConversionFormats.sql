-- Conversion formats. Format is a ConversionFormatTypes name (Jpeg, Gif, Png, Tiff, Eps, WebSafe, Original);
-- NULL width, height or DPI means "keep". SystemFormat 1 marks the formats the program makes for itself.
-- ImageEffects holds the format's image effects (ConversionFormat.ImageEffects) as XML, NULL for none.
IF OBJECT_ID('IS_ConversionFormats') IS NULL
CREATE TABLE IS_ConversionFormats (
	ConversionFormatId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name varchar(100) NOT NULL,
	Format varchar(20) NOT NULL,
	Height int NULL,
	Width int NULL,
	DPI int NULL,
	KeepAspectRatio tinyint NOT NULL DEFAULT 1,
	SystemFormat tinyint NULL,
	ICCProfile varchar(255) NULL,
	UnsharpMask bit NOT NULL DEFAULT 0,
	CompressionQuality int NOT NULL DEFAULT 0,
	AspectRatio decimal(18, 6) NOT NULL DEFAULT 0,
	ImageEffects nvarchar(max) NULL
)
GO
--BEGIN PostInstallation
-- The thumbnail formats (DataFactory.IconThumbnailFormat, SmallThumbnailFormat and BigThumbnailFormat).
IF NOT EXISTS (SELECT * FROM IS_ConversionFormats WHERE Name = 'IconThumbnail')
	INSERT INTO IS_ConversionFormats (Name, Format, Height, Width, DPI, KeepAspectRatio, SystemFormat)
	VALUES ('IconThumbnail', 'WebSafe', 50, 50, NULL, 1, 1)
GO
IF NOT EXISTS (SELECT * FROM IS_ConversionFormats WHERE Name = 'SmallThumbnail')
	INSERT INTO IS_ConversionFormats (Name, Format, Height, Width, DPI, KeepAspectRatio, SystemFormat)
	VALUES ('SmallThumbnail', 'WebSafe', 100, 100, NULL, 1, 1)
GO
IF NOT EXISTS (SELECT * FROM IS_ConversionFormats WHERE Name = 'BigThumbnail')
	INSERT INTO IS_ConversionFormats (Name, Format, Height, Width, DPI, KeepAspectRatio, SystemFormat)
	VALUES ('BigThumbnail', 'WebSafe', 300, 300, NULL, 1, 1)
GO
--END PostInstallation
