-- Deletes a category and takes the files out of it.
IF OBJECT_ID('spDeleteCategory') IS NOT NULL
	DROP PROCEDURE spDeleteCategory
GO
CREATE PROCEDURE spDeleteCategory
	@CategoryID int
AS
SET NOCOUNT ON;
DELETE FROM IS_DataObjectCategories WHERE Category_id = @CategoryID
DELETE FROM IS_Categories WHERE Category_id = @CategoryID
GO
