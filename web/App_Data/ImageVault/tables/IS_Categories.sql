-- Categories (spAddCategory, spUpdateCategory, spDeleteCategory).
IF OBJECT_ID('IS_Categories') IS NULL
CREATE TABLE IS_Categories (
	Category_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Name nvarchar(100) NOT NULL
)
GO
