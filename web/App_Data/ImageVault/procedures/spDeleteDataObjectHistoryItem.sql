-- Removes a former original from a file's history (the caller deletes its file).
IF OBJECT_ID('spDeleteDataObjectHistoryItem') IS NOT NULL
	DROP PROCEDURE spDeleteDataObjectHistoryItem
GO
CREATE PROCEDURE spDeleteDataObjectHistoryItem
	@dataObjectHistory_id int,
	@dataObject_id int
AS
SET NOCOUNT ON;
DELETE FROM IS_DataObjectHistories WHERE DataObjectHistory_id = @dataObjectHistory_id AND DataObject_id = @dataObject_id
GO
