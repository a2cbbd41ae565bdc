-- Rights on the special albums held by a user (spSetRightsForUser, spAddUserToRights, spClearRightsForType).
IF OBJECT_ID('IS_UserRights') IS NULL
CREATE TABLE IS_UserRights (
	RightsId int NOT NULL,
	User_Id int NOT NULL,
	Value int NOT NULL DEFAULT 0,
	PRIMARY KEY (RightsId, User_Id)
)
GO
