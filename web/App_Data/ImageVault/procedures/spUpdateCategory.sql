-- Renames a category.
IF OBJECT_ID('spUpdateCategory') IS NOT NULL
	DROP PROCEDURE spUpdateCategory
GO
CREATE PROCEDURE spUpdateCategory
	@ID int,
	@Name nvarchar(100)
AS
SET NOCOUNT ON;
UPDATE IS_Categories SET Name = @Name WHERE Category_id = @ID
GO
