-- Opens a new order (state 1) as the user's active one; returns its id in @OrderId. The user is an IS_Users id
-- (@UserID, 2.x callers) or a CMS user name (@UserName), added when new.
IF OBJECT_ID('spAddOrder') IS NOT NULL
	DROP PROCEDURE spAddOrder
GO
CREATE PROCEDURE spAddOrder
	@UserID int = NULL,
	@UserName nvarchar(255) = NULL,
	@OrderId int OUTPUT
AS
SET NOCOUNT ON;
IF @UserID IS NULL
BEGIN
	SELECT @UserID = User_id FROM IS_Users WHERE ID = @UserName
	IF @UserID IS NULL
	BEGIN
		INSERT INTO IS_Users (ID) VALUES (@UserName)
		SET @UserID = SCOPE_IDENTITY()
	END
END
UPDATE IS_Orders SET Active = 0 WHERE UserId = @UserID
INSERT INTO IS_Orders (UserId, OrderStatus, OrderDate, Active, SendCD, ZipSize)
VALUES (@UserID, 1, GETDATE(), 1, 0, 0)
SET @OrderId = SCOPE_IDENTITY()
GO
