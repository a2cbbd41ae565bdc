-- Records that a user is in a group.
IF OBJECT_ID('spAddUserGroup') IS NOT NULL
	DROP PROCEDURE spAddUserGroup
GO
CREATE PROCEDURE spAddUserGroup
	@UserID int,
	@GroupID int
AS
SET NOCOUNT ON;
IF NOT EXISTS (SELECT * FROM IS_UsersGroups WHERE UserID = @UserID AND GroupID = @GroupID)
	INSERT INTO IS_UsersGroups (UserID, GroupID) VALUES (@UserID, @GroupID)
GO
