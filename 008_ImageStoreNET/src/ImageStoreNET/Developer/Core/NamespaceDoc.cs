namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// ImageStoreNET.Developer.Core contains classes that are used to access files and albums in the ImageVault database.
    /// <para>
    ///	ImageStoreNET.Developer.Core implements the IFileSystem interface of Edit 5.1.065. To use ImageVault with
    ///	ImageVault you will therefor have to have Edit 5.1.065 or higher installed.
    /// </para>
    /// <para>
    ///	ImageStoreNET.Developer.Core can be used without Edit 5.1.065 or higher, but then you will number of
    ///	features will be disabled.
    /// </para>
    /// </summary>

    class NamespaceDoc
    {
    }
}
