-- Sets the value of a right on a special album for a group.
IF OBJECT_ID('spSetRightsForGroup') IS NOT NULL
	DROP PROCEDURE spSetRightsForGroup
GO
CREATE PROCEDURE spSetRightsForGroup
	@Group_Id int,
	@RightsId int,
	@Value int
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_GroupRights WHERE RightsId = @RightsId AND Group_Id = @Group_Id)
	UPDATE IS_GroupRights SET Value = @Value WHERE RightsId = @RightsId AND Group_Id = @Group_Id
ELSE
	INSERT INTO IS_GroupRights (RightsId, Group_Id, Value) VALUES (@RightsId, @Group_Id, @Value)
GO
