-- Selects the id of the user logged on in a session, or -1.
IF OBJECT_ID('spIsLoggedOn') IS NOT NULL
	DROP PROCEDURE spIsLoggedOn
GO
CREATE PROCEDURE spIsLoggedOn
	@SessionID varchar(100)
AS
SET NOCOUNT ON;
DECLARE @userId int
SELECT @userId = MAX(User_ID) FROM IS_UserSessions WHERE SessionID = @SessionID
IF @userId IS NULL
	SET @userId = -1
ELSE
	UPDATE IS_UserSessions SET LastAccessed = GETDATE() WHERE User_ID = @userId AND SessionID = @SessionID
SELECT @userId AS User_id
GO
