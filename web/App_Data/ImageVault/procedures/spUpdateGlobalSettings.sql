-- Sets a value in IS_GlobalSettings.
IF OBJECT_ID('spUpdateGlobalSettings') IS NOT NULL
	DROP PROCEDURE spUpdateGlobalSettings
GO
CREATE PROCEDURE spUpdateGlobalSettings
	@key varchar(100),
	@value nvarchar(max) = NULL
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_GlobalSettings WHERE [Key] = @key)
	UPDATE IS_GlobalSettings SET [Value] = @value WHERE [Key] = @key
ELSE
	INSERT INTO IS_GlobalSettings ([Key], [Value]) VALUES (@key, @value)
GO
