-- Groups known to ImageVault: ID is the group name in the CMS, EPiID its security id there.
IF OBJECT_ID('IS_Groups') IS NULL
CREATE TABLE IS_Groups (
	Group_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ID nvarchar(255) NOT NULL,
	EPiID int NULL
)
GO
