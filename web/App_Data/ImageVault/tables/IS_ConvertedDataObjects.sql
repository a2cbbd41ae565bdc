-- Converted copies of a file, one per conversion format (spAddConvertedImage, spDeleteConvertedImage).
IF OBJECT_ID('IS_ConvertedDataObjects') IS NULL
CREATE TABLE IS_ConvertedDataObjects (
	DataObject_id int NOT NULL,
	ConversionFormatId int NOT NULL,
	Path varchar(255) NULL,
	Changed tinyint NOT NULL DEFAULT 0,
	PRIMARY KEY (DataObject_id, ConversionFormatId)
)
GO
