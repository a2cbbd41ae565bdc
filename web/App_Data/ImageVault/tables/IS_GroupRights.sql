-- Rights on the special albums held by a group (spSetRightsForGroup, spAddGroupToRights, spClearRightsForType).
IF OBJECT_ID('IS_GroupRights') IS NULL
CREATE TABLE IS_GroupRights (
	RightsId int NOT NULL,
	Group_Id int NOT NULL,
	Value int NOT NULL DEFAULT 0,
	PRIMARY KEY (RightsId, Group_Id)
)
GO
