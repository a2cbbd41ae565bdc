namespace ImageStoreNET.Developer.Security
{
    /// <summary>
    /// Defines file access rights.
    /// </summary>
    public enum IVAccessLevel
    {
        /// <summary>
        /// Completely ignores security settings on the physical file.
        /// </summary>
        IgnoreAccess, 

        /// <summary>
        /// The required access level to receive the URL pointing to the physical file.
        /// </summary>
        ReadAccess
    }
}
