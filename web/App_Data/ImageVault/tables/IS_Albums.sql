-- The album tree, kept as a nested set (Lft/Rgt); the root album has no parent.
-- spUpdateAlbum, spDeleteAlbum and spGetImageCount keep it; the album selects read it.
IF OBJECT_ID('IS_Albums') IS NULL
CREATE TABLE IS_Albums (
	Album_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	AlbumName varchar(100) NOT NULL,
	Personal tinyint NOT NULL DEFAULT 0,
	AlbumDescription varchar(500) NULL,
	CreatedDate datetime NULL,
	ChangedDate datetime NULL,
	NotifyDaysBeforeArchive int NULL,
	ParentAlbumId int NULL,
	HasOriginalFormat tinyint NULL,
	TotalPhysicalSize bigint NULL,
	TotalFileCount int NULL,
	Lft int NULL,
	Rgt int NULL,
	FileSizeRestriction bigint NULL
)
GO
--BEGIN PostInstallation
-- The root album (the first album made gets id 1).
IF NOT EXISTS (SELECT * FROM IS_Albums)
	INSERT INTO IS_Albums (AlbumName, Personal, AlbumDescription, CreatedDate, ChangedDate, NotifyDaysBeforeArchive, ParentAlbumId, Lft, Rgt, FileSizeRestriction)
	VALUES ('ImageVault', 0, NULL, GETDATE(), GETDATE(), -1, NULL, 1, 2, 0)
GO
--END PostInstallation
