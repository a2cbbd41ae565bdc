-- Records the zip file the shopping job made for an order and the order's new state (3 or 4).
IF OBJECT_ID('spFinishOrder') IS NOT NULL
	DROP PROCEDURE spFinishOrder
GO
CREATE PROCEDURE spFinishOrder
	@OrderId int,
	@ZipFilePath varchar(255) = NULL,
	@ZipSize bigint = 0,
	@OrderStatus int
AS
SET NOCOUNT ON;
UPDATE IS_Orders SET ZipFilePath = @ZipFilePath, ZipSize = @ZipSize, OrderStatus = @OrderStatus
WHERE OrderId = @OrderId
GO
