-- Adds (@Thumbnail_id 0 or less) or updates a thumbnail file; returns its id in @Thumbnail_id.
IF OBJECT_ID('spUpdateThumbnail') IS NOT NULL
	DROP PROCEDURE spUpdateThumbnail
GO
CREATE PROCEDURE spUpdateThumbnail
	@Thumbnail_id int OUTPUT,
	@Path varchar(255),
	@Type_id int
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_Thumbnails WHERE Thumbnail_id = @Thumbnail_id)
	UPDATE IS_Thumbnails SET Path = @Path, Type_id = @Type_id WHERE Thumbnail_id = @Thumbnail_id
ELSE
BEGIN
	INSERT INTO IS_Thumbnails (Path, Type_id) VALUES (@Path, @Type_id)
	SET @Thumbnail_id = SCOPE_IDENTITY()
END
GO
