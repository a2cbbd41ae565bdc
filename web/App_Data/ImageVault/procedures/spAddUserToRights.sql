-- Adds a user (by CMS name, added to IS_Users when new) to the rights of a special album
-- (@RightsTypeId is the IS_Rights TypeId), with no rights yet.
IF OBJECT_ID('spAddUserToRights') IS NOT NULL
	DROP PROCEDURE spAddUserToRights
GO
CREATE PROCEDURE spAddUserToRights
	@UserName nvarchar(255),
	@RightsTypeId int
AS
SET NOCOUNT ON;
DECLARE @id int
SELECT @id = User_id FROM IS_Users WHERE ID = @UserName
IF @id IS NULL
BEGIN
	INSERT INTO IS_Users (ID) VALUES (@UserName)
	SET @id = SCOPE_IDENTITY()
END
INSERT INTO IS_UserRights (RightsId, User_Id, Value)
SELECT r.RightsId, @id, 0 FROM IS_Rights r
WHERE r.TypeId = @RightsTypeId
	AND NOT EXISTS (SELECT * FROM IS_UserRights x WHERE x.RightsId = r.RightsId AND x.User_Id = @id)
GO
