-- Metadata fields. MetaDataTypeId: 1 text, 2 date, 3 created date, 4 archived before, 5 archived after.
IF OBJECT_ID('IS_MetaData') IS NULL
CREATE TABLE IS_MetaData (
	MetaData_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MetaData nvarchar(100) NOT NULL,
	Description nvarchar(500) NULL,
	MustBeEntered bit NOT NULL DEFAULT 0,
	DefaultShow bit NOT NULL DEFAULT 0,
	MetaDataTypeId int NOT NULL DEFAULT 1,
	IptcKey_id int NULL,
	UseAsAltText bit NULL
)
GO
--BEGIN PostInstallation
-- Metadata 1 is the title: a new file gets its original file name in it (AddNewImageToDatabase),
-- and it is the value shown with the file (DefaultShow).
IF NOT EXISTS (SELECT * FROM IS_MetaData)
	INSERT INTO IS_MetaData (MetaData, Description, MustBeEntered, DefaultShow, MetaDataTypeId, IptcKey_id, UseAsAltText)
	VALUES ('Title', '', 0, 1, 1, NULL, 1)
GO
--END PostInstallation
