/*
 * Numeric codes that distinguish a user identity from a group identity.
 */
namespace ImageVault
{
    public enum IdentityType : int
    {
        User=1,
        Group=2
    }
}
