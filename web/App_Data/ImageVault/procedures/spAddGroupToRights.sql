-- Adds a group (by CMS name, added to IS_Groups when new) to the rights of a special album
-- (@RightsTypeId is the IS_Rights TypeId), with no rights yet.
IF OBJECT_ID('spAddGroupToRights') IS NOT NULL
	DROP PROCEDURE spAddGroupToRights
GO
CREATE PROCEDURE spAddGroupToRights
	@GroupName nvarchar(255),
	@RightsTypeId int
AS
SET NOCOUNT ON;
DECLARE @id int
SELECT @id = Group_id FROM IS_Groups WHERE ID = @GroupName
IF @id IS NULL
BEGIN
	INSERT INTO IS_Groups (ID) VALUES (@GroupName)
	SET @id = SCOPE_IDENTITY()
END
INSERT INTO IS_GroupRights (RightsId, Group_Id, Value)
SELECT r.RightsId, @id, 0 FROM IS_Rights r
WHERE r.TypeId = @RightsTypeId
	AND NOT EXISTS (SELECT * FROM IS_GroupRights x WHERE x.RightsId = r.RightsId AND x.Group_Id = @id)
GO
