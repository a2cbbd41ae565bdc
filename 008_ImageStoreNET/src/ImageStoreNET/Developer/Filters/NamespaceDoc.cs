namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// ImageStoreNET.Developer.Filters contains classes that are used to filter out files from albums.
    /// <para>
    ///	ImageStoreNET.Developer.Filters is suited to be used with other methods in the Developer library
    ///	to present image texts from ImageVault in styled containers, i.e. albumsets, slideshows, and
    ///	tree structures.
    /// </para>
    /// </summary>

    class NamespaceDoc
    {
    }
}
