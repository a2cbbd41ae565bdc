-- Sets the value of a right on a special album for a user.
IF OBJECT_ID('spSetRightsForUser') IS NOT NULL
	DROP PROCEDURE spSetRightsForUser
GO
CREATE PROCEDURE spSetRightsForUser
	@User_Id int,
	@RightsId int,
	@Value int
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_UserRights WHERE RightsId = @RightsId AND User_Id = @User_Id)
	UPDATE IS_UserRights SET Value = @Value WHERE RightsId = @RightsId AND User_Id = @User_Id
ELSE
	INSERT INTO IS_UserRights (RightsId, User_Id, Value) VALUES (@RightsId, @User_Id, @Value)
GO
