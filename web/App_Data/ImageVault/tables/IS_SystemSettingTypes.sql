-- Types of system settings: type is an ImageVaultSystemSettingTypes value.
IF OBJECT_ID('IS_SystemSettingTypes') IS NULL
CREATE TABLE IS_SystemSettingTypes (
	systemSettingType_id int NOT NULL PRIMARY KEY,
	type int NOT NULL
)
GO
--BEGIN PostInstallation
-- String, Boolean, Integer, Decimal, UInteger, Email.
IF NOT EXISTS (SELECT * FROM IS_SystemSettingTypes)
BEGIN
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (1, 1)
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (2, 2)
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (3, 3)
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (4, 4)
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (5, 5)
	INSERT INTO IS_SystemSettingTypes (systemSettingType_id, type) VALUES (6, 6)
END
GO
--END PostInstallation
