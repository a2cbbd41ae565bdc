-- The files. Album_id NULL is the upload album; Type_id 1 is an image; the archive dates come from
-- the metadata of types 4 and 5 (spAddMetaDataForDataObjects).
IF OBJECT_ID('IS_DataObjects') IS NULL
CREATE TABLE IS_DataObjects (
	DataObject_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Album_id int NULL,
	Username nvarchar(255) NOT NULL,
	DateAdded datetime NOT NULL,
	Path varchar(255) NULL,
	Type_id int NOT NULL,
	Name varchar(50) NULL,
	SmallThumbnail_id int NULL,
	LargeThumbnail_id int NULL,
	Flag int NOT NULL DEFAULT 0,
	ArchivedBeforeDate datetime NULL,
	ArchivedAfterDate datetime NULL
)
GO
