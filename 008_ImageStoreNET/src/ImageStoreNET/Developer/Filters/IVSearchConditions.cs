namespace ImageStoreNET.Developer.Filters
{
    /// <summary>
    /// Defines the condition which filter criterium.
    /// </summary>
    public enum IVSearchConditions
    {
        /// <summary>
        /// Resultant file list must match all filter criteria.
        /// Multiple values can be specified per filter. If so, all
        /// values will be compared with an OR-statement. Each filter 
        /// type (i.e. meta data) will still be compared with an AND-statement 
        /// to any other given filters.
        /// </summary>
        And,

        /// <summary>
        /// Resultant file list must match at least one filter criterium.
        /// Multiple values can be specified per filter. If so, all
        /// values will be compared with an OR-statement. With this option, each
        /// and every filter value is handled as an individual filter type. This means
        /// that multiple values of the same filter type will be handled as separate
        /// filter criteria.
        /// </summary>
        Or
    }
}
