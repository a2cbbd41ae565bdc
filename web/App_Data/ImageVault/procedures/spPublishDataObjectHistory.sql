-- Makes a former original the original again; the current original takes its place in the history.
IF OBJECT_ID('spPublishDataObjectHistory') IS NOT NULL
	DROP PROCEDURE spPublishDataObjectHistory
GO
CREATE PROCEDURE spPublishDataObjectHistory
	@dataObjectHistory_id int,
	@dataObject_id int
AS
SET NOCOUNT ON;
DECLARE @path varchar(255), @name varchar(50), @historyPath varchar(255), @historyName varchar(50)
SELECT @historyPath = Filename, @historyName = OriginalFilename FROM IS_DataObjectHistories
WHERE DataObjectHistory_id = @dataObjectHistory_id AND DataObject_id = @dataObject_id
IF @historyPath IS NULL
	RETURN 0
SELECT @path = Path, @name = Name FROM IS_DataObjects WHERE DataObject_id = @dataObject_id
UPDATE IS_DataObjects SET Path = @historyPath, Name = @historyName WHERE DataObject_id = @dataObject_id
UPDATE IS_DataObjectHistories SET Filename = @path, OriginalFilename = @name, DateChanged = GETDATE()
WHERE DataObjectHistory_id = @dataObjectHistory_id
RETURN 0
GO
