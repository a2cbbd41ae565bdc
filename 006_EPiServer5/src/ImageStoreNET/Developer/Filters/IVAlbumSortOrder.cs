/*
 * Sort choices for album listings, mostly field and direction pairs; None comes first, so it is
 * the default, and the Created pair lists Ascending first.
 */
namespace ImageStoreNET.Developer.Filters
{
    public enum IVAlbumSortOrder
    {
        None,
        FileNameDescending,
        FileNameAscending,
        TitleDescending,
        TitleAscending,
        FileSizeDescending,
        FileSizeAscending,
        CreatedAscending,
        CreatedDescending,
        AlbumNameAscending,
        AlbumNameDescending
    }
}
