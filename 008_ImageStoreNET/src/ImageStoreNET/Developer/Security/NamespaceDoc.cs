namespace ImageStoreNET.Developer.Security
{
    /// <summary>
    /// ImageStoreNET.Developer.Security contains classes that are used to access ImageVault's access control system.
    /// </summary>

    class NamespaceDoc
    {
    }
}
