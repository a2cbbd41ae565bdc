-- Adds or updates the image list of a page property (found by @ImageListId, else by page, work page
-- and property); returns its id in @ImageListId.
IF OBJECT_ID('spUpdateImageList') IS NOT NULL
	DROP PROCEDURE spUpdateImageList
GO
CREATE PROCEDURE spUpdateImageList
	@PageId int,
	@WorkPageId int,
	@PageDefinitionId int,
	@ImageListId int OUTPUT,
	@NrOfColumns int = 3,
	@MaxNrOfRows int = 0,
	@ViewThumbnail int = 1
AS
SET NOCOUNT ON;
IF NOT EXISTS (SELECT * FROM IS_ImageLists WHERE ImageListId = @ImageListId)
BEGIN
	SET @ImageListId = NULL
	SELECT @ImageListId = ImageListId FROM IS_ImageLists
	WHERE PageId = @PageId AND WorkPageId = @WorkPageId AND PageDefinitionId = @PageDefinitionId
END
IF @ImageListId IS NULL
BEGIN
	INSERT INTO IS_ImageLists (PageId, WorkPageId, PageDefinitionId, NrOfColumns, MaxNrOfRows, ViewThumbnail)
	VALUES (@PageId, @WorkPageId, @PageDefinitionId, @NrOfColumns, @MaxNrOfRows, @ViewThumbnail)
	SET @ImageListId = SCOPE_IDENTITY()
END
ELSE
	UPDATE IS_ImageLists
	SET PageId = @PageId, WorkPageId = @WorkPageId, PageDefinitionId = @PageDefinitionId,
		NrOfColumns = @NrOfColumns, MaxNrOfRows = @MaxNrOfRows, ViewThumbnail = @ViewThumbnail
	WHERE ImageListId = @ImageListId
GO
