-- Rights on the special albums. RightsId is a RightsType value; TypeId is the album the right is on
-- (-1 upload album, -2 archive, -3 shopping).
IF OBJECT_ID('IS_Rights') IS NULL
CREATE TABLE IS_Rights (
	RightsId int NOT NULL PRIMARY KEY,
	Name varchar(100) NOT NULL,
	TypeId int NOT NULL
)
GO
--BEGIN PostInstallation
IF NOT EXISTS (SELECT * FROM IS_Rights)
BEGIN
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (1, 'UploadAlbumRight', -1)
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (2, 'UploadAlbumAdmin', -1)
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (3, 'ArchiveAlbumRead', -2)
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (4, 'ArchiveAlbumChange', -2)
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (5, 'ShoppingAlbumRight', -3)
	INSERT INTO IS_Rights (RightsId, Name, TypeId) VALUES (6, 'ShoppingAlbumAdmin', -3)
END
GO
--END PostInstallation
