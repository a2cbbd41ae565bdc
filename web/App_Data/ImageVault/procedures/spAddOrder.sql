-- Opens a new order (state 1) as the user's active one; returns its id in @OrderId.
IF OBJECT_ID('spAddOrder') IS NOT NULL
	DROP PROCEDURE spAddOrder
GO
CREATE PROCEDURE spAddOrder
	@UserID int,
	@OrderId int OUTPUT
AS
SET NOCOUNT ON;
UPDATE IS_Orders SET Active = 0 WHERE UserId = @UserID
INSERT INTO IS_Orders (UserId, OrderStatus, OrderDate, Active, SendCD, ZipSize)
VALUES (@UserID, 1, GETDATE(), 1, 0, 0)
SET @OrderId = SCOPE_IDENTITY()
GO
