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
--BEGIN PostInstallation
-- The settings kept in the database, with their groups and defaults (DataFactory reads them through
-- ImageVaultConfigurationHandler where the ImageVault section of web.config does not hold them).
IF NOT EXISTS (SELECT * FROM IS_SystemSettingGroups)
BEGIN
	INSERT INTO IS_SystemSettingGroups (name) VALUES ('General')
	INSERT INTO IS_SystemSettingGroups (name) VALUES ('Images')
	INSERT INTO IS_SystemSettingGroups (name) VALUES ('ScheduledJobs')
	INSERT INTO IS_SystemSettingGroups (name) VALUES ('Mirroring')
END
GO
IF NOT EXISTS (SELECT * FROM IS_SystemSettings)
BEGIN
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'UserAccountReplacementUsername', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'EmailFromAdress', '', 6, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'EnableAlbumSizeRestriction', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'MandatoryCategoriesDisabled', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'UseOriginalFilenameAsContentDisposition', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'AddIdToContentDisposition', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'EnableShoppingOrderCD', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'General'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'LinkIconWidth', '16', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'LinkIconHeight', '16', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'MaxImageWidth', '0', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'MaxImageHeight', '0', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'AllowOverrideMaxImageSize', 'false', 2, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'DefaultImageCompressionQuality', '85', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'NoneConvertableFileTypes', 'swf,svg,ico', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Images'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'DaysToKeepImagesInUpload', '0', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'ScheduledJobs'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'FinishedOrdersRemoveAfterDays', '0', 5, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'ScheduledJobs'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'ImportFolder', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'ScheduledJobs'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'FileListExportPath', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'ScheduledJobs'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'FileListIncludeExtensions', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'ScheduledJobs'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'MirroringPhysicalPath', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Mirroring'
	INSERT INTO IS_SystemSettings (settingName, settingValue, systemSettingType_id, systemsettinggroup_id)
		SELECT 'MirroringVirtualPath', '', 1, systemsettinggroup_id FROM IS_SystemSettingGroups WHERE name = 'Mirroring'
END
GO
--END PostInstallation
