-- Records that a file is used on a page (@UsedImageId -1), or updates such a record.
IF OBJECT_ID('spUpdateUsedImages') IS NOT NULL
	DROP PROCEDURE spUpdateUsedImages
GO
CREATE PROCEDURE spUpdateUsedImages
	@UsedImageId int = -1,
	@SiteId nvarchar(100) = NULL,
	@PageIdentity nvarchar(255),
	@OriginalId int,
	@Url nvarchar(1000) = NULL
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM IS_UsedImages WHERE UsedImageId = @UsedImageId)
	UPDATE IS_UsedImages SET SiteId = @SiteId, PageIdentity = @PageIdentity, OriginalId = @OriginalId, Url = @Url
	WHERE UsedImageId = @UsedImageId
ELSE
	INSERT INTO IS_UsedImages (SiteId, PageIdentity, OriginalId, OldOriginalId, Url)
	VALUES (@SiteId, @PageIdentity, @OriginalId, @OriginalId, @Url)
GO
