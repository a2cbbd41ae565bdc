-- The categories of a file (spAddCategories, spDeleteDataObjectCategories).
IF OBJECT_ID('IS_DataObjectCategories') IS NULL
CREATE TABLE IS_DataObjectCategories (
	DataObject_id int NOT NULL,
	Category_id int NOT NULL,
	PRIMARY KEY (DataObject_id, Category_id)
)
GO
