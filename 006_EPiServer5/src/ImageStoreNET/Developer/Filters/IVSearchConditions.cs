/*
 * Search conditions, mixing logical joins (And, Or) with string-match modes (StartsWith, EndsWith,
 * Like).
 */
namespace ImageStoreNET.Developer.Filters
{
    public enum IVSearchConditions
    {
        And,
        Or,
        StartsWith,
        EndsWith,
        Like
    }
}
