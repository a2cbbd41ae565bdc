-- Adds an IPTC value to a file; @IptcKey is the field name, added to IS_IptcKeys when new.
IF OBJECT_ID('spAddIptcDataToImage') IS NOT NULL
	DROP PROCEDURE spAddIptcDataToImage
GO
CREATE PROCEDURE spAddIptcDataToImage
	@DataObject_id int,
	@IptcKey nvarchar(100),
	@IptcValue nvarchar(max) = NULL
AS
SET NOCOUNT ON;
DECLARE @keyId int
SELECT @keyId = IptcKey_id FROM IS_IptcKeys WHERE Name = @IptcKey
IF @keyId IS NULL
BEGIN
	INSERT INTO IS_IptcKeys (Name) VALUES (@IptcKey)
	SET @keyId = SCOPE_IDENTITY()
END
INSERT INTO IS_IptcValues (DataObject_id, IptcKey_id, IptcValue) VALUES (@DataObject_id, @keyId, @IptcValue)
GO
