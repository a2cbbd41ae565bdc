-- Image list properties on CMS pages (spUpdateImageList).
IF OBJECT_ID('IS_ImageLists') IS NULL
CREATE TABLE IS_ImageLists (
	ImageListId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	PageId int NOT NULL,
	WorkPageId int NOT NULL,
	PageDefinitionId int NOT NULL,
	NrOfColumns int NOT NULL DEFAULT 3,
	MaxNrOfRows int NOT NULL DEFAULT 0,
	ViewThumbnail tinyint NOT NULL DEFAULT 1
)
GO
