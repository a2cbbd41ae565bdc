-- Logs a user on in a session (adding the user when new); selects the user's id.
IF OBJECT_ID('spLogon') IS NOT NULL
	DROP PROCEDURE spLogon
GO
CREATE PROCEDURE spLogon
	@ID nvarchar(255),
	@SessionID varchar(100),
	@EPiID int = NULL
AS
SET NOCOUNT ON;
DECLARE @userId int
SELECT @userId = User_id FROM IS_Users WHERE ID = @ID
IF @userId IS NULL
BEGIN
	INSERT INTO IS_Users (ID, EPiID) VALUES (@ID, @EPiID)
	SET @userId = SCOPE_IDENTITY()
END
ELSE
	UPDATE IS_Users SET EPiID = @EPiID WHERE User_id = @userId

IF EXISTS (SELECT * FROM IS_UserSessions WHERE User_ID = @userId AND SessionID = @SessionID)
	UPDATE IS_UserSessions SET LastLogon = GETDATE(), LastAccessed = GETDATE()
	WHERE User_ID = @userId AND SessionID = @SessionID
ELSE
	INSERT INTO IS_UserSessions (User_ID, SessionID, LastLogon, LastAccessed)
	VALUES (@userId, @SessionID, GETDATE(), GETDATE())

SELECT @userId AS User_id
GO
