-- Selects the ids of the users whose name, first name or last name contains @searchString.
IF OBJECT_ID('sp_iv_GetUserIDs') IS NOT NULL
	DROP PROCEDURE sp_iv_GetUserIDs
GO
CREATE PROCEDURE sp_iv_GetUserIDs
	@searchString nvarchar(255)
AS
SET NOCOUNT ON;
SELECT pkID FROM tblSID
WHERE Type IN (2, 4, 7, 9)
	AND (Name LIKE '%' + @searchString + '%' OR FirstName LIKE '%' + @searchString + '%' OR LastName LIKE '%' + @searchString + '%')
ORDER BY Name
GO
