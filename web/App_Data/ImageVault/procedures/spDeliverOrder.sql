-- Marks an order as delivered: state 4 (finished).
IF OBJECT_ID('spDeliverOrder') IS NOT NULL
	DROP PROCEDURE spDeliverOrder
GO
CREATE PROCEDURE spDeliverOrder
	@OrderId int
AS
SET NOCOUNT ON;
UPDATE IS_Orders SET OrderStatus = 4 WHERE OrderId = @OrderId
GO
