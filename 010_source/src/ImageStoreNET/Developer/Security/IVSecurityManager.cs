/*
 * Access levels for security checks; NoAccess is given IgnoreAccess's underlying value, 0.
 */
using System.Security.Principal;


namespace ImageStoreNET.Developer.Security
{
    public enum IVAccessLevel { IgnoreAccess, ReadAccess, NoAccess = IgnoreAccess };

}
