-- Puts a file in a category.
IF OBJECT_ID('spAddCategories') IS NOT NULL
	DROP PROCEDURE spAddCategories
GO
CREATE PROCEDURE spAddCategories
	@DataObject_id int,
	@Category_id int
AS
SET NOCOUNT ON;
IF NOT EXISTS (SELECT * FROM IS_DataObjectCategories WHERE DataObject_id = @DataObject_id AND Category_id = @Category_id)
	INSERT INTO IS_DataObjectCategories (DataObject_id, Category_id) VALUES (@DataObject_id, @Category_id)
GO
