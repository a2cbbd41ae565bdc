-- Where files are used on CMS pages. OriginalId is the file now linked, OldOriginalId the file first linked.
IF OBJECT_ID('IS_UsedImages') IS NULL
CREATE TABLE IS_UsedImages (
	UsedImageId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	SiteId nvarchar(100) NULL,
	PageIdentity nvarchar(255) NOT NULL,
	OriginalId int NOT NULL,
	OldOriginalId int NOT NULL,
	Url nvarchar(1000) NULL
)
GO
