-- Removes all categories from a file (before spAddCategories adds the new set).
IF OBJECT_ID('spDeleteDataObjectCategories') IS NOT NULL
	DROP PROCEDURE spDeleteDataObjectCategories
GO
CREATE PROCEDURE spDeleteDataObjectCategories
	@DataObjectID int
AS
SET NOCOUNT ON;
DELETE FROM IS_DataObjectCategories WHERE DataObject_id = @DataObjectID
GO
