/*
 * Bit flags for image access: none, the user, or everyone.
 */
using System;

namespace ImageVault
{
    [Flags]
    public enum ImageRight : int
    {
        Forbidden=0,
        UserAllowed=1,
        EveryoneAllowed=2
    }
}
