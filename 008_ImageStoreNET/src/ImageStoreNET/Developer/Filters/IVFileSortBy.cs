namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Defines the sort order for file queries.
    /// </summary>
    public enum IVFileSortBy
    {
        /// <summary>
        /// Do not sort the resultant file list.
        /// </summary>
        None,

        /// <summary>
        /// Name of the image file.
        /// </summary>
        FileName,

        /// <summary>
        /// Title of image file object.
        /// </summary>
        Title,

        /// <summary>
        /// Physical filesize of the file.
        /// </summary>
        FileSize,

        /// <summary>
        /// Date and time file was created. Not file system creation datetime.
        /// </summary>
        Created,

        /// <summary>
        /// Name of the album in which the file resides.
        /// </summary>
        AlbumName,

        /// <summary>
        /// Extension of the image file.
        /// </summary>
        FileExtension,

        /// <summary>
        /// Boolean value stating whether the file is an image file.
        /// </summary>
        IsImage,

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        Width,

        /// <summary>
        /// Image height in pixels.
        /// </summary>
        Height
    }
}
