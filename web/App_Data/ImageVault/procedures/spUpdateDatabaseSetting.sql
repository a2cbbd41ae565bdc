-- Sets the value of a system setting.
IF OBJECT_ID('spUpdateDatabaseSetting') IS NOT NULL
	DROP PROCEDURE spUpdateDatabaseSetting
GO
CREATE PROCEDURE spUpdateDatabaseSetting
	@systemSetting_id int,
	@settingValue nvarchar(max) = NULL
AS
SET NOCOUNT ON;
UPDATE IS_SystemSettings SET settingValue = @settingValue WHERE systemSetting_id = @systemSetting_id
GO
