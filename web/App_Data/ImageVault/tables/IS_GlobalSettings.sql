-- Settings the program keeps for itself (spUpdateGlobalSettings).
IF OBJECT_ID('IS_GlobalSettings') IS NULL
CREATE TABLE IS_GlobalSettings (
	[Key] varchar(100) NOT NULL PRIMARY KEY,
	[Value] nvarchar(max) NULL
)
GO
--BEGIN PostInstallation
-- The id of this database, which sites sharing it compare (DataFactory.DatabaseGuid, AuthenticationService.Remove).
IF NOT EXISTS (SELECT * FROM IS_GlobalSettings WHERE [Key] = 'DatabaseGuid')
	INSERT INTO IS_GlobalSettings ([Key], [Value]) VALUES ('DatabaseGuid', CONVERT(varchar(36), NEWID()))
GO
--END PostInstallation
