-- Stands in for the EPiServer 4 CMS database (not the real product's schema): the tables and procedures of the
-- host that ImageVault reads directly. Users and groups are security ids in tblSID; Type is a
-- SecurityIdentityType value (users: 2 extranet, 4 Windows, 7 invited, 9 LDAP; groups: 1 local, 3 built-in,
-- 5 global, 8 LDAP). Run it with SqlUtil.RunInstallationScript on this folder.

IF OBJECT_ID('tblPage') IS NULL
CREATE TABLE tblPage (
	pkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	fkParentID int NULL,
	PublishedVersion int NULL
)
GO

IF OBJECT_ID('tblWorkProperty') IS NULL
CREATE TABLE tblWorkProperty (
	fkPageID int NOT NULL,
	fkWorkPageID int NOT NULL,
	fkPageDefinitionID int NOT NULL,
	Number int NULL,
	PRIMARY KEY (fkWorkPageID, fkPageDefinitionID)
)
GO

IF OBJECT_ID('tblSID') IS NULL
CREATE TABLE tblSID (
	pkID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Type int NOT NULL,
	Name nvarchar(255) NOT NULL,
	Description nvarchar(255) NULL,
	ADsPath nvarchar(255) NULL,
	FirstName nvarchar(255) NULL,
	LastName nvarchar(255) NULL
)
GO

IF OBJECT_ID('tblSIDGroupMember') IS NULL
CREATE TABLE tblSIDGroupMember (
	fkGroupID int NOT NULL,
	fkMemberID int NOT NULL,
	PRIMARY KEY (fkGroupID, fkMemberID)
)
GO

-- Lists security ids: @Type -2 any user, -1 any group, 0 any, else that type; @Name '' for all, else names
-- starting with it; built-in groups only when @Builtin is 1.
IF OBJECT_ID('netSidList') IS NOT NULL
	DROP PROCEDURE netSidList
GO
CREATE PROCEDURE netSidList
	@Type int = 0,
	@Name nvarchar(255) = N'',
	@Builtin int = 0
AS
SET NOCOUNT ON;
SELECT pkID AS SID, Type, Name, Description, ADsPath, FirstName, LastName
FROM tblSID
WHERE (@Type = 0
		OR (@Type = -2 AND Type IN (2, 4, 7, 9))
		OR (@Type = -1 AND Type IN (1, 3, 5, 8))
		OR Type = @Type)
	AND (@Builtin = 1 OR Type <> 3)
	AND Name LIKE ISNULL(@Name, N'') + '%'
ORDER BY Name
GO

-- Saves a number property of a page version.
IF OBJECT_ID('editSavePropertyNumber') IS NOT NULL
	DROP PROCEDURE editSavePropertyNumber
GO
CREATE PROCEDURE editSavePropertyNumber
	@PageID int,
	@WorkPageID int,
	@PageDefinitionID int,
	@Override bit = 0,
	@Number int = NULL
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM tblWorkProperty WHERE fkWorkPageID = @WorkPageID AND fkPageDefinitionID = @PageDefinitionID)
	UPDATE tblWorkProperty SET fkPageID = @PageID, Number = @Number
	WHERE fkWorkPageID = @WorkPageID AND fkPageDefinitionID = @PageDefinitionID
ELSE
	INSERT INTO tblWorkProperty (fkPageID, fkWorkPageID, fkPageDefinitionID, Number)
	VALUES (@PageID, @WorkPageID, @PageDefinitionID, @Number)
GO

--BEGIN PostInstallation
-- The built-in groups the EPiServer stand-in also starts with (EPiServer.DataAbstraction.Sid), in its order.
IF NOT EXISTS (SELECT * FROM tblSID)
BEGIN
	INSERT INTO tblSID (Type, Name, Description) VALUES (3, 'Everyone', 'Every visitor')
	INSERT INTO tblSID (Type, Name, Description) VALUES (3, 'Anonymous', 'Visitors not logged in')
	INSERT INTO tblSID (Type, Name, Description) VALUES (1, 'Administrators', 'Administrators')
END
GO
--END PostInstallation
