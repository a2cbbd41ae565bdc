-- Removes a file from an order.
IF OBJECT_ID('spDeleteOrderRow') IS NOT NULL
	DROP PROCEDURE spDeleteOrderRow
GO
CREATE PROCEDURE spDeleteOrderRow
	@OrderRowId int
AS
SET NOCOUNT ON;
DELETE FROM IS_OrderRows WHERE OrderRowId = @OrderRowId
GO
