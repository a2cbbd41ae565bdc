/*
 * Fields an album list can be sorted by; None comes first, so it is the default.
 */
namespace ImageVault.EPiServer5.Legacy.Developer.Filters
{
    public enum IVAlbumSortBy
    {
        None,
        Name,
        NrOfFiles,
        ParentAlbum,
        Path
    }
}
