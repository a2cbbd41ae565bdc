-- Selects the members of the groups in @sidList (group ids, comma separated).
IF OBJECT_ID('sp_iv_GetSidMembers') IS NOT NULL
	DROP PROCEDURE sp_iv_GetSidMembers
GO
CREATE PROCEDURE sp_iv_GetSidMembers
	@sidList varchar(4000)
AS
SET NOCOUNT ON;
SELECT DISTINCT s.pkID, s.Type, s.Name, s.Description, s.ADsPath, s.FirstName, s.LastName
FROM tblSID s
	INNER JOIN tblSIDGroupMember m ON m.fkMemberID = s.pkID
WHERE ',' + REPLACE(@sidList, ' ', '') + ',' LIKE '%,' + CONVERT(varchar(12), m.fkGroupID) + ',%'
ORDER BY s.Name
GO
