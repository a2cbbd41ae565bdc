-- Former originals of a file (spChangeOriginal, spPublishDataObjectHistory, spDeleteDataObjectHistoryItem).
IF OBJECT_ID('IS_DataObjectHistories') IS NULL
CREATE TABLE IS_DataObjectHistories (
	DataObjectHistory_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DataObject_id int NOT NULL,
	Filename varchar(255) NULL,
	OriginalFilename varchar(50) NULL,
	FormatInfo nvarchar(max) NULL,
	DateChanged datetime NULL
)
GO
