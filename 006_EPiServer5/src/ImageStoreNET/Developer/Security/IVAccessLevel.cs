/*
 * Access levels; IgnoreAccess comes first, so a default value means IgnoreAccess.
 */
namespace ImageStoreNET.Developer.Security
{
    public enum IVAccessLevel
    {
        IgnoreAccess,
        ReadAccess
    }
}
