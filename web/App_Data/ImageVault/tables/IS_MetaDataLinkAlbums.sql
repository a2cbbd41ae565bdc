-- The metadata fields used in an album (spDeleteMetaDataForAlbum, spAddMetaDataForAlbum).
IF OBJECT_ID('IS_MetaDataLinkAlbums') IS NULL
CREATE TABLE IS_MetaDataLinkAlbums (
	Album_id int NOT NULL,
	MetaData_id int NOT NULL,
	MustBeEntered tinyint NOT NULL DEFAULT 0,
	UseAsAltText bit NULL,
	PRIMARY KEY (Album_id, MetaData_id)
)
GO
--BEGIN PostInstallation
-- The root album uses the title.
IF NOT EXISTS (SELECT * FROM IS_MetaDataLinkAlbums)
	INSERT INTO IS_MetaDataLinkAlbums (Album_id, MetaData_id, MustBeEntered, UseAsAltText)
	VALUES (1, 1, 0, 1)
GO
--END PostInstallation
