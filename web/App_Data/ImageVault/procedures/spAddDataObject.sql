-- Adds a file (to the upload album when @Album_id is NULL) and returns its id in @DataObject_id.
-- The file's owner is @Username; 2.x callers give @User_id (an IS_Users id) instead, and a @FormatInfo
-- that is not kept here: 3.x keeps the format of a file in IS_FormatInformations.
IF OBJECT_ID('spAddDataObject') IS NOT NULL
	DROP PROCEDURE spAddDataObject
GO
CREATE PROCEDURE spAddDataObject
	@DataObject_id int OUTPUT,
	@Username nvarchar(255) = NULL,
	@path varchar(255),
	@Type_id int = 1,
	@Album_id int = NULL,
	@Name varchar(50) = NULL,
	@User_id int = NULL,
	@FormatInfo nvarchar(max) = NULL
AS
SET NOCOUNT ON;
IF @Username IS NULL
	SELECT @Username = ID FROM IS_Users WHERE User_id = @User_id
INSERT INTO IS_DataObjects (Album_id, Username, DateAdded, Path, Type_id, Name, Flag)
VALUES (@Album_id, ISNULL(@Username, ''), GETDATE(), @path, @Type_id, @Name, 0)
SET @DataObject_id = SCOPE_IDENTITY()
GO
