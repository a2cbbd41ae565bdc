namespace ImageStoreNET.Developer.Filters
{

    /// <summary>
    /// This is required by Sandcastle Help File Builder to generate the "Protocol Handlers and Filters" namespace
    /// Could contain different filters and prtocol handlers.
    /// Combined with the IFilter interfaces
    /// </summary>
    class NamespaceDoc
    {
    }
}
