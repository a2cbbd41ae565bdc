-- The conversion formats a view right allows (LINQ to SQL, 003's model).
IF OBJECT_ID('IS_AlbumIdentityConversionFormatsViewRights') IS NULL
CREATE TABLE IS_AlbumIdentityConversionFormatsViewRights (
	AlbumIdentityViewRights_id int NOT NULL,
	ConversionFormatId int NOT NULL,
	PRIMARY KEY (AlbumIdentityViewRights_id, ConversionFormatId)
)
GO
