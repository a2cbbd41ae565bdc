-- The largest image sizes a view right may allow (LINQ to SQL, 003's model).
IF OBJECT_ID('IS_ImageMaxSizes') IS NULL
CREATE TABLE IS_ImageMaxSizes (
	MaxSizeId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	MaxSize int NOT NULL
)
GO
