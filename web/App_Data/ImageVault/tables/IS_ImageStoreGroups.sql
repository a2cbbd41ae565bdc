-- Album rights of a group: Rights holds EffectiveAlbumRights bits.
IF OBJECT_ID('IS_ImageStoreGroups') IS NULL
CREATE TABLE IS_ImageStoreGroups (
	Album_id int NOT NULL,
	Group_id int NOT NULL,
	Rights tinyint NOT NULL DEFAULT 0,
	HighBandwidth tinyint NOT NULL DEFAULT 0,
	PRIMARY KEY (Album_id, Group_id)
)
GO
