-- Album rights of a user: Rights holds EffectiveAlbumRights bits (1 use, 2 move, 4 change, 8 delete, 16 view, 32 administer).
IF OBJECT_ID('IS_ImageStoreUsers') IS NULL
CREATE TABLE IS_ImageStoreUsers (
	Album_id int NOT NULL,
	User_id int NOT NULL,
	Rights tinyint NOT NULL DEFAULT 0,
	HighBandwidth tinyint NOT NULL DEFAULT 0,
	PRIMARY KEY (Album_id, User_id)
)
GO
