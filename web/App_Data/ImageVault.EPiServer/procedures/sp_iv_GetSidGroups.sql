-- Selects the groups a security id is a member of.
IF OBJECT_ID('sp_iv_GetSidGroups') IS NOT NULL
	DROP PROCEDURE sp_iv_GetSidGroups
GO
CREATE PROCEDURE sp_iv_GetSidGroups
	@id int
AS
SET NOCOUNT ON;
SELECT s.pkID, s.Type, s.Name, s.Description, s.ADsPath, s.FirstName, s.LastName
FROM tblSID s
	INNER JOIN tblSIDGroupMember m ON m.fkGroupID = s.pkID
WHERE m.fkMemberID = @id
ORDER BY s.Name
GO
