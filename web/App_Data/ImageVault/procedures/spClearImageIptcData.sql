-- Removes the IPTC values of a file.
IF OBJECT_ID('spClearImageIptcData') IS NOT NULL
	DROP PROCEDURE spClearImageIptcData
GO
CREATE PROCEDURE spClearImageIptcData
	@DataObject_id int
AS
SET NOCOUNT ON;
DELETE FROM IS_IptcValues WHERE DataObject_id = @DataObject_id
GO
