-- Adds a user (by CMS user name) unless known; returns its id in @ID.
IF OBJECT_ID('spAddUser') IS NOT NULL
	DROP PROCEDURE spAddUser
GO
CREATE PROCEDURE spAddUser
	@name nvarchar(255),
	@EPiID int = NULL,
	@ID int OUTPUT
AS
SET NOCOUNT ON;
SET @ID = NULL
SELECT @ID = User_id FROM IS_Users WHERE ID = @name
IF @ID IS NULL
BEGIN
	INSERT INTO IS_Users (ID, EPiID) VALUES (@name, @EPiID)
	SET @ID = SCOPE_IDENTITY()
END
ELSE
	UPDATE IS_Users SET EPiID = @EPiID WHERE User_id = @ID
GO
