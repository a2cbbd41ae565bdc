-- Metadata values of a file, per language ('' is the value for every language).
IF OBJECT_ID('IS_MetaDataLinkDataObjects') IS NULL
CREATE TABLE IS_MetaDataLinkDataObjects (
	DataObject_id int NOT NULL,
	MetaData_id int NOT NULL,
	Language nvarchar(10) NOT NULL DEFAULT '',
	MetaDataValue nvarchar(max) NULL,
	PRIMARY KEY (DataObject_id, MetaData_id, Language)
)
GO
