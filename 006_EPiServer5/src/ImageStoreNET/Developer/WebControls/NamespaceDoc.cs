namespace ImageStoreNET.Developer.WebControls
{
/// <summary>
/// The namespace contains all classes for the admin pages
/// </summary>
    class NamespaceDoc
    {
    }
}
