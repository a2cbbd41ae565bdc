-- Places an order: state 2 (processing), for the shopping job to make.
IF OBJECT_ID('spProcessOrder') IS NOT NULL
	DROP PROCEDURE spProcessOrder
GO
CREATE PROCEDURE spProcessOrder
	@OrderId int,
	@SendCD tinyint = 0,
	@DeliveryAdress nvarchar(500) = NULL
AS
SET NOCOUNT ON;
UPDATE IS_Orders
SET OrderStatus = 2, Active = 0, SendCD = @SendCD, DeliveryAdress = @DeliveryAdress, OrderDate = GETDATE()
WHERE OrderId = @OrderId
GO
