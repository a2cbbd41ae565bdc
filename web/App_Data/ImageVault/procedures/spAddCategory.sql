-- Adds a category; returns its id in @ID.
IF OBJECT_ID('spAddCategory') IS NOT NULL
	DROP PROCEDURE spAddCategory
GO
CREATE PROCEDURE spAddCategory
	@ID int OUTPUT,
	@Name nvarchar(100)
AS
SET NOCOUNT ON;
INSERT INTO IS_Categories (Name) VALUES (@Name)
SET @ID = SCOPE_IDENTITY()
GO
