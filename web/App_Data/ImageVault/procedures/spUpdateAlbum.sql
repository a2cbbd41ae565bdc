-- Adds an album (@Album_id 0 or less) as the last child of @ParentAlbumId, or updates one and moves it
-- with its sub albums when @ParentAlbumId changes (a move into itself is refused before anything changes); keeps Lft/Rgt.
-- Returns the album id in @Album_id.
IF OBJECT_ID('spUpdateAlbum') IS NOT NULL
	DROP PROCEDURE spUpdateAlbum
GO
CREATE PROCEDURE spUpdateAlbum
	@Album_id int OUTPUT,
	@Name varchar(100),
	@Description varchar(500) = NULL,
	@Personal tinyint = 0,
	@NotifyDaysBeforeArchive int = NULL,
	@FileSizeRestriction bigint = 0,
	@ParentAlbumId int = NULL
AS
SET NOCOUNT ON;
DECLARE @lft int, @rgt int, @width int, @oldParentId int, @parentLft int, @parentRgt int

IF NOT EXISTS (SELECT * FROM IS_Albums WHERE Album_id = @Album_id)
BEGIN
	IF @ParentAlbumId IS NULL
		SELECT @parentRgt = ISNULL(MAX(Rgt), 0) + 1 FROM IS_Albums
	ELSE
		SELECT @parentRgt = Rgt FROM IS_Albums WHERE Album_id = @ParentAlbumId
	IF @parentRgt IS NULL
	BEGIN
		RAISERROR('spUpdateAlbum: the parent album does not exist', 16, 1)
		RETURN -1
	END

	UPDATE IS_Albums SET Rgt = Rgt + 2 WHERE Rgt >= @parentRgt
	UPDATE IS_Albums SET Lft = Lft + 2 WHERE Lft > @parentRgt
	INSERT INTO IS_Albums (AlbumName, AlbumDescription, Personal, NotifyDaysBeforeArchive, FileSizeRestriction, ParentAlbumId, CreatedDate, ChangedDate, Lft, Rgt)
	VALUES (@Name, @Description, @Personal, @NotifyDaysBeforeArchive, @FileSizeRestriction, @ParentAlbumId, GETDATE(), GETDATE(), @parentRgt, @parentRgt + 1)
	SET @Album_id = SCOPE_IDENTITY()
	RETURN 0
END

SELECT @lft = Lft, @rgt = Rgt, @oldParentId = ParentAlbumId FROM IS_Albums WHERE Album_id = @Album_id
SELECT @parentLft = Lft, @parentRgt = Rgt FROM IS_Albums WHERE Album_id = @ParentAlbumId
IF @ParentAlbumId IS NOT NULL AND @ParentAlbumId <> ISNULL(@oldParentId, 0) AND (@parentRgt IS NULL OR (@parentLft >= @lft AND @parentLft <= @rgt))
BEGIN
	RAISERROR('spUpdateAlbum: an album can only be moved to an album outside itself', 16, 1)
	RETURN -1
END

UPDATE IS_Albums
SET AlbumName = @Name, AlbumDescription = @Description, Personal = @Personal,
	NotifyDaysBeforeArchive = @NotifyDaysBeforeArchive, FileSizeRestriction = @FileSizeRestriction, ChangedDate = GETDATE()
WHERE Album_id = @Album_id
IF @ParentAlbumId IS NULL OR @ParentAlbumId = ISNULL(@oldParentId, 0)
	RETURN 0

-- Take the album and its sub albums out (marked by negative Lft/Rgt) and close the gap they leave.
SET @width = @rgt - @lft + 1
UPDATE IS_Albums SET Lft = -Lft, Rgt = -Rgt WHERE Lft >= @lft AND Rgt <= @rgt
UPDATE IS_Albums SET Lft = Lft - @width WHERE Lft > @rgt
UPDATE IS_Albums SET Rgt = Rgt - @width WHERE Rgt > @rgt

-- Open a gap at the end of the new parent and put them in it.
SELECT @parentRgt = Rgt FROM IS_Albums WHERE Album_id = @ParentAlbumId
UPDATE IS_Albums SET Lft = Lft + @width WHERE Lft >= @parentRgt
UPDATE IS_Albums SET Rgt = Rgt + @width WHERE Rgt >= @parentRgt
UPDATE IS_Albums SET Lft = @parentRgt - @lft - Lft, Rgt = @parentRgt - @lft - Rgt WHERE Lft < 0
UPDATE IS_Albums SET ParentAlbumId = @ParentAlbumId WHERE Album_id = @Album_id
RETURN 0
GO
