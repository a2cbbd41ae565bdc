-- The format of a file's original, one row per file.
IF OBJECT_ID('IS_FormatInformations') IS NULL
CREATE TABLE IS_FormatInformations (
	DataObject_id int NOT NULL PRIMARY KEY,
	Format varchar(50) NULL,
	Width int NULL,
	Height int NULL,
	FileSize bigint NULL,
	Depth varchar(50) NULL,
	Resolution int NULL,
	ColorSpace varchar(50) NULL,
	Extension varchar(50) NULL,
	Drawable bit NULL,
	ContainsColorProfile bit NULL
)
GO
