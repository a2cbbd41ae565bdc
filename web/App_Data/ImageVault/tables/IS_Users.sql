-- Users known to ImageVault: ID is the user name in the CMS, EPiID its security id there.
IF OBJECT_ID('IS_Users') IS NULL
CREATE TABLE IS_Users (
	User_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ID nvarchar(255) NOT NULL,
	EPiID int NULL
)
GO
