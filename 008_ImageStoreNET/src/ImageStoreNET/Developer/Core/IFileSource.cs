namespace ImageStoreNET.Developer.Core 
{
    /// <summary>
    /// Represents a control which hosts a list of IVFileData-objects.
    /// </summary>
    public interface IFileSource
    {
        /// <summary>
        /// Gets the currently selected file.
        /// </summary>
        IVFileData CurrentFile{get;}
    }
}
