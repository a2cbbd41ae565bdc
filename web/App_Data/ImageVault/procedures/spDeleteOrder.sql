-- Deletes an order with its rows.
IF OBJECT_ID('spDeleteOrder') IS NOT NULL
	DROP PROCEDURE spDeleteOrder
GO
CREATE PROCEDURE spDeleteOrder
	@OrderId int
AS
SET NOCOUNT ON;
DELETE FROM IS_OrderRows WHERE OrderId = @OrderId
DELETE FROM IS_Orders WHERE OrderId = @OrderId
GO
