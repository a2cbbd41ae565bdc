/*
 * Enumerations for sorting and searching. Album sort orders combine the field and the direction in
 * one value. File sorting names only the field and pairs it with a separate IVSortDirection.
 * Search condition kinds are listed as well.
 */
namespace ImageStoreNET.Developer.Filters
{
    public enum IVAlbumSortOrder{ None, FileNameDescending, FileNameAscending, TitleDescending,
    TitleAscending, FileSizeDescending, FileSizeAscending, CreatedAscending, CreatedDescending,
    AlbumNameAscending, AlbumNameDescending };

    public enum IVFileSortBy { None, FileName, Title, FileSize, Created, AlbumName, FileExtension, IsImage, Width, Height }
    public enum IVSearchConditions { And, Or, StartsWith, EndsWith, Like }
    public enum IVSortDirection { Ascending, Descending}
}
