/*
 * Fields a file list can be sorted by; None comes first, so it is the default value.
 */
namespace ImageStoreNET.Developer.Filters
{
    public enum IVFileSortBy
    {
        None,
        FileName,
        Title,
        FileSize,
        Created,
        AlbumName,
        FileExtension,
        IsImage,
        Width,
        Height
    }
}
