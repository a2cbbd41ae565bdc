-- Makes an open order the active one of a user (by CMS user name, added when new); 0 leaves none active.
IF OBJECT_ID('spUpdateActiveOrder') IS NOT NULL
	DROP PROCEDURE spUpdateActiveOrder
GO
CREATE PROCEDURE spUpdateActiveOrder
	@OrderId int,
	@UserName nvarchar(255),
	@EPiID int = NULL
AS
SET NOCOUNT ON;
DECLARE @userId int
SELECT @userId = User_id FROM IS_Users WHERE ID = @UserName
IF @userId IS NULL
BEGIN
	INSERT INTO IS_Users (ID, EPiID) VALUES (@UserName, @EPiID)
	SET @userId = SCOPE_IDENTITY()
END
UPDATE IS_Orders SET Active = 0 WHERE UserId = @userId AND OrderId <> @OrderId
UPDATE IS_Orders SET Active = 1 WHERE UserId = @userId AND OrderId = @OrderId AND OrderStatus = 1
GO
