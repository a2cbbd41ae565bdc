-- Shopping orders. OrderStatus is an IS_OrderStatus id; Active marks a user's open order (the shopping cart).
IF OBJECT_ID('IS_Orders') IS NULL
CREATE TABLE IS_Orders (
	OrderId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserId int NOT NULL,
	OrderStatus int NOT NULL DEFAULT 1,
	OrderDate datetime NULL,
	Active tinyint NOT NULL DEFAULT 0,
	SendCD tinyint NOT NULL DEFAULT 0,
	DeliveryAdress nvarchar(500) NULL,
	ZipFilePath varchar(255) NULL,
	ZipSize bigint NULL
)
GO
