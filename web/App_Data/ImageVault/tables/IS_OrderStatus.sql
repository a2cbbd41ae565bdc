-- Order states: the shopping job takes orders in state 2 and leaves them in 3 (a CD is to be sent) or 4.
IF OBJECT_ID('IS_OrderStatus') IS NULL
CREATE TABLE IS_OrderStatus (
	OrderStatusId int NOT NULL PRIMARY KEY,
	OrderStatusName varchar(50) NOT NULL
)
GO
--BEGIN PostInstallation
IF NOT EXISTS (SELECT * FROM IS_OrderStatus)
BEGIN
	INSERT INTO IS_OrderStatus (OrderStatusId, OrderStatusName) VALUES (1, 'Open')
	INSERT INTO IS_OrderStatus (OrderStatusId, OrderStatusName) VALUES (2, 'Processing')
	INSERT INTO IS_OrderStatus (OrderStatusId, OrderStatusName) VALUES (3, 'Delivering')
	INSERT INTO IS_OrderStatus (OrderStatusId, OrderStatusName) VALUES (4, 'Finished')
END
GO
--END PostInstallation
