namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Defines the sort order for file queries.
    /// </summary>
    public enum IVSortDirection
    {
        /// <summary>
        /// Sorts the query results in ascending order. Smallest number or shortest
        /// string will appear first in the resultant file list.
        /// </summary>
        Ascending,
        
        /// <summary>
        /// Sorts the query results in descending order. Largest number or longest
        /// string will appear first in the resultant file list.
        /// </summary>
        Descending
    }
}
