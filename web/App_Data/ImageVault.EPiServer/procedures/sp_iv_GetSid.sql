-- ImageVault's procedures in the EPiServer database (EPiDataStore, on EPConfig.ConnectionString): they read
-- EPiServer's users and groups (tblSID, tblSIDGroupMember).
-- Selects the security id with a name.
IF OBJECT_ID('sp_iv_GetSid') IS NOT NULL
	DROP PROCEDURE sp_iv_GetSid
GO
CREATE PROCEDURE sp_iv_GetSid
	@name nvarchar(255)
AS
SET NOCOUNT ON;
SELECT pkID AS SID, Type AS type, Name AS name, Description AS description, ADsPath AS adspath,
	FirstName AS firstname, LastName AS lastname
FROM tblSID
WHERE Name = @name
GO
