-- IPTC values of a file (spClearImageIptcData, spAddIptcDataToImage).
IF OBJECT_ID('IS_IptcValues') IS NULL
CREATE TABLE IS_IptcValues (
	DataObject_id int NOT NULL,
	IptcKey_id int NOT NULL,
	IptcValue nvarchar(max) NULL
)
GO
