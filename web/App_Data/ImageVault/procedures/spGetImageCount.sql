-- Counts the files per album, archived ones (@Archived 1) or the others (0); with @CountCategories 1
-- per album and category. Archived: today is before ArchivedBeforeDate or after ArchivedAfterDate.
IF OBJECT_ID('spGetImageCount') IS NOT NULL
	DROP PROCEDURE spGetImageCount
GO
CREATE PROCEDURE spGetImageCount
	@Archived int = 0,
	@CountCategories bigint = 0
AS
SET NOCOUNT ON;
DECLARE @now datetime
SET @now = GETDATE()

IF @CountCategories = 1
	SELECT o.Album_id, c.Category_id, c.Name AS CategoryName, COUNT(*) AS NrOfImages
	FROM IS_DataObjects o
		INNER JOIN IS_DataObjectCategories dc ON dc.DataObject_id = o.DataObject_id
		INNER JOIN IS_Categories c ON c.Category_id = dc.Category_id
	WHERE o.Album_id IS NOT NULL
		AND ((@Archived = 0 AND @now > ISNULL(o.ArchivedBeforeDate, '1753-01-01') AND @now < ISNULL(o.ArchivedAfterDate, '9999-12-31'))
		OR (@Archived <> 0 AND (@now <= ISNULL(o.ArchivedBeforeDate, '1753-01-01') OR @now >= ISNULL(o.ArchivedAfterDate, '9999-12-31'))))
	GROUP BY o.Album_id, c.Category_id, c.Name
ELSE
	SELECT o.Album_id, COUNT(*) AS NrOfImages
	FROM IS_DataObjects o
	WHERE o.Album_id IS NOT NULL
		AND ((@Archived = 0 AND @now > ISNULL(o.ArchivedBeforeDate, '1753-01-01') AND @now < ISNULL(o.ArchivedAfterDate, '9999-12-31'))
		OR (@Archived <> 0 AND (@now <= ISNULL(o.ArchivedBeforeDate, '1753-01-01') OR @now >= ISNULL(o.ArchivedAfterDate, '9999-12-31'))))
	GROUP BY o.Album_id
GO
