-- The groups of a user, stored at logon (spClearUsersGroups, spAddUserGroup).
IF OBJECT_ID('IS_UsersGroups') IS NULL
CREATE TABLE IS_UsersGroups (
	UserID int NOT NULL,
	GroupID int NOT NULL,
	PRIMARY KEY (UserID, GroupID)
)
GO
