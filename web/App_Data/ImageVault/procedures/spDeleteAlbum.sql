-- Deletes an album with its sub albums and their settings; keeps Lft/Rgt. Files left in them go to the
-- upload album. The root album is not deleted.
IF OBJECT_ID('spDeleteAlbum') IS NOT NULL
	DROP PROCEDURE spDeleteAlbum
GO
CREATE PROCEDURE spDeleteAlbum
	@ID int
AS
SET NOCOUNT ON;
DECLARE @lft int, @rgt int, @parentId int

SELECT @lft = Lft, @rgt = Rgt, @parentId = ParentAlbumId FROM IS_Albums WHERE Album_id = @ID
IF @lft IS NULL OR @parentId IS NULL
	RETURN 0

UPDATE IS_DataObjects SET Album_id = NULL
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_AlbumConversionFormats
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_MetaDataLinkAlbums
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_ImageStoreUsers
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_ImageStoreGroups
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_AlbumIdentityConversionFormatsViewRights
WHERE AlbumIdentityViewRights_id IN (SELECT AlbumIdentityViewRights_id FROM IS_AlbumIdentityViewRights
	WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt))
DELETE FROM IS_AlbumIdentityViewRights
WHERE Album_id IN (SELECT Album_id FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt)
DELETE FROM IS_Albums WHERE Lft >= @lft AND Rgt <= @rgt

UPDATE IS_Albums SET Lft = Lft - (@rgt - @lft + 1) WHERE Lft > @rgt
UPDATE IS_Albums SET Rgt = Rgt - (@rgt - @lft + 1) WHERE Rgt > @rgt
RETURN 0
GO
