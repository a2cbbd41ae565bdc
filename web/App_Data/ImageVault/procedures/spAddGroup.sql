-- Adds a group (by CMS group name) unless known; returns its id in @ID.
IF OBJECT_ID('spAddGroup') IS NOT NULL
	DROP PROCEDURE spAddGroup
GO
CREATE PROCEDURE spAddGroup
	@name nvarchar(255),
	@EPiID int = NULL,
	@ID int OUTPUT
AS
SET NOCOUNT ON;
SET @ID = NULL
SELECT @ID = Group_id FROM IS_Groups WHERE ID = @name
IF @ID IS NULL
BEGIN
	INSERT INTO IS_Groups (ID, EPiID) VALUES (@name, @EPiID)
	SET @ID = SCOPE_IDENTITY()
END
ELSE
	UPDATE IS_Groups SET EPiID = @EPiID WHERE Group_id = @ID
GO
