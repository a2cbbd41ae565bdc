-- Gives a file a new original: the current one is kept in IS_DataObjectHistories. @newFormatInfo is what
-- 2.x callers give; 3.x keeps the format of the new original in IS_FormatInformations.
IF OBJECT_ID('spChangeOriginal') IS NOT NULL
	DROP PROCEDURE spChangeOriginal
GO
CREATE PROCEDURE spChangeOriginal
	@dataObject_id int,
	@newFilename varchar(255),
	@newOriginalFilename varchar(50),
	@newFormatInfo nvarchar(max) = NULL
AS
SET NOCOUNT ON;
INSERT INTO IS_DataObjectHistories (DataObject_id, Filename, OriginalFilename, FormatInfo, DateChanged)
SELECT DataObject_id, Path, Name, NULL, GETDATE() FROM IS_DataObjects WHERE DataObject_id = @dataObject_id
UPDATE IS_DataObjects SET Path = @newFilename, Name = @newOriginalFilename WHERE DataObject_id = @dataObject_id
GO
