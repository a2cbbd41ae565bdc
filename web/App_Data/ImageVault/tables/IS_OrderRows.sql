-- The files of an order, with the conversion format to deliver them in (0 is the original).
IF OBJECT_ID('IS_OrderRows') IS NULL
CREATE TABLE IS_OrderRows (
	OrderRowId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	OrderId int NOT NULL,
	DataObjectId int NOT NULL,
	ConversionFormatId int NOT NULL,
	ConversionFormatName varchar(100) NULL,
	ImagePath varchar(255) NULL,
	ThumbNailPath varchar(255) NULL,
	FormatInfo nvarchar(max) NULL,
	Title nvarchar(255) NULL
)
GO
