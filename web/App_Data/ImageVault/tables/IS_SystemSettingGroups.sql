-- Groups the system settings are shown in.
IF OBJECT_ID('IS_SystemSettingGroups') IS NULL
CREATE TABLE IS_SystemSettingGroups (
	systemsettinggroup_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	name varchar(100) NOT NULL
)
GO
