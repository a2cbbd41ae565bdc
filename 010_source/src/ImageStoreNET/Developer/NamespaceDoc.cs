namespace ImageStoreNET.Developer
{
    /// <summary>
    /// This class will only contain the namespace documentation and will not be accessible.
    /// </summary>
    class NamespaceDoc
    {
        /// <summary>
        /// Exists only to carry the documentation for this namespace.
        /// </summary>
        public NamespaceDoc()
        {
        }
    }
}
