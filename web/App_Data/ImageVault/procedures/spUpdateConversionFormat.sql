-- Adds (@ConversionFormatId 0 or less) or updates a conversion format; returns its id in @ConversionFormatId.
-- @UnsharpMask, @CompressionQuality, @AspectRatio and @ImageEffects (XML) are the members 3.x's ConversionFormat adds.
IF OBJECT_ID('spUpdateConversionFormat') IS NOT NULL
	DROP PROCEDURE spUpdateConversionFormat
GO
CREATE PROCEDURE spUpdateConversionFormat
	@ConversionFormatId int OUTPUT,
	@Name varchar(100),
	@Width int = NULL,
	@Height int = NULL,
	@DPI int = NULL,
	@Format varchar(20),
	@KeepAspectRatio tinyint = 1,
	@SystemFormat tinyint = 0,
	@ICCProfile varchar(255) = NULL,
	@UnsharpMask bit = 0,
	@CompressionQuality int = 0,
	@AspectRatio decimal(18, 6) = 0,
	@ImageEffects nvarchar(max) = NULL
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_ConversionFormats WHERE ConversionFormatId = @ConversionFormatId)
	UPDATE IS_ConversionFormats
	SET Name = @Name, Width = @Width, Height = @Height, DPI = @DPI, Format = @Format, KeepAspectRatio = @KeepAspectRatio,
		SystemFormat = @SystemFormat, ICCProfile = @ICCProfile, UnsharpMask = @UnsharpMask,
		CompressionQuality = @CompressionQuality, AspectRatio = @AspectRatio, ImageEffects = @ImageEffects
	WHERE ConversionFormatId = @ConversionFormatId
ELSE
BEGIN
	INSERT INTO IS_ConversionFormats (Name, Width, Height, DPI, Format, KeepAspectRatio, SystemFormat, ICCProfile, UnsharpMask, CompressionQuality, AspectRatio, ImageEffects)
	VALUES (@Name, @Width, @Height, @DPI, @Format, @KeepAspectRatio, @SystemFormat, @ICCProfile, @UnsharpMask, @CompressionQuality, @AspectRatio, @ImageEffects)
	SET @ConversionFormatId = SCOPE_IDENTITY()
END
GO
