-- IPTC field names, added as files bring them (spAddIptcDataToImage).
IF OBJECT_ID('IS_IptcKeys') IS NULL
CREATE TABLE IS_IptcKeys (
	IptcKey_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name nvarchar(100) NOT NULL
)
GO
