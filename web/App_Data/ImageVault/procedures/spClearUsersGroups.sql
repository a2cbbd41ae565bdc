-- Forgets the groups of a user (before spAddUserGroup adds the current ones).
IF OBJECT_ID('spClearUsersGroups') IS NOT NULL
	DROP PROCEDURE spClearUsersGroups
GO
CREATE PROCEDURE spClearUsersGroups
	@UserID int
AS
SET NOCOUNT ON;
DELETE FROM IS_UsersGroups WHERE UserID = @UserID
GO
