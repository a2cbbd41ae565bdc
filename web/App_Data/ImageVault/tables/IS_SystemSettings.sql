-- System settings edited in the admin mode (spUpdateDatabaseSetting).
IF OBJECT_ID('IS_SystemSettings') IS NULL
CREATE TABLE IS_SystemSettings (
	systemSetting_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	settingName varchar(100) NOT NULL,
	settingValue nvarchar(max) NULL,
	systemSettingType_id int NOT NULL,
	systemsettinggroup_id int NULL
)
GO
