-- View rights per album and user or group (read and written through LINQ to SQL, 003's model).
IF OBJECT_ID('IS_AlbumIdentityViewRights') IS NULL
CREATE TABLE IS_AlbumIdentityViewRights (
	AlbumIdentityViewRights_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Album_id int NOT NULL,
	IdentityTypeId int NOT NULL,
	IdentityName nvarchar(255) NOT NULL,
	MaxSizeId int NULL
)
GO
