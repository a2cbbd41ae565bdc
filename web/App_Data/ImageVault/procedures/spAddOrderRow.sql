-- Adds a file to an order, in a conversion format (0: the original).
IF OBJECT_ID('spAddOrderRow') IS NOT NULL
	DROP PROCEDURE spAddOrderRow
GO
CREATE PROCEDURE spAddOrderRow
	@OrderId int,
	@DataObjectId int,
	@ConversionFormatId int,
	@ImagePath varchar(255) = NULL,
	@ThumbNailPath varchar(255) = NULL,
	@FormatInfo nvarchar(max) = NULL,
	@Title nvarchar(255) = NULL
AS
SET NOCOUNT ON;
INSERT INTO IS_OrderRows (OrderId, DataObjectId, ConversionFormatId, ConversionFormatName, ImagePath, ThumbNailPath, FormatInfo, Title)
SELECT @OrderId, @DataObjectId, @ConversionFormatId,
	(SELECT Name FROM IS_ConversionFormats WHERE ConversionFormatId = @ConversionFormatId),
	@ImagePath, @ThumbNailPath, @FormatInfo, @Title
GO
