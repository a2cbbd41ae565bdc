-- Logged on sessions (spLogon, spIsLoggedOn).
IF OBJECT_ID('IS_UserSessions') IS NULL
CREATE TABLE IS_UserSessions (
	User_ID int NOT NULL,
	SessionID varchar(100) NOT NULL,
	LastLogon datetime NULL,
	LastAccessed datetime NULL,
	PRIMARY KEY (User_ID, SessionID)
)
GO
