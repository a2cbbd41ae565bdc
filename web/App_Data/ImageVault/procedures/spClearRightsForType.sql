-- Removes all users' and groups' rights on a special album (@TypeId is the IS_Rights TypeId).
IF OBJECT_ID('spClearRightsForType') IS NOT NULL
	DROP PROCEDURE spClearRightsForType
GO
CREATE PROCEDURE spClearRightsForType
	@TypeId int
AS
SET NOCOUNT ON;
DELETE FROM IS_UserRights WHERE RightsId IN (SELECT RightsId FROM IS_Rights WHERE TypeId = @TypeId)
DELETE FROM IS_GroupRights WHERE RightsId IN (SELECT RightsId FROM IS_Rights WHERE TypeId = @TypeId)
GO
