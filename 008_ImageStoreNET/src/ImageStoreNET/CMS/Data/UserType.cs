/*
 * Numbers the kinds of user and group identities. The concrete kinds run from 1 to 9, which
 * MinValue and MaxValue alias, and the Any members sit outside that range at 0, -1 and -2.
 */
using System.Security;
using System.Web;
using EPiServer.Core;
using EPiServer.Security;
using ImageStoreNET.CMS.EPiServerInterfaces;

namespace ImageStoreNET.CMS.Data {
    public enum UserType
    {
        AnyGroupSid = -1,
        AnySidType = 0,
        AnyUserSid = -2,
        AuthorityDomain = 6,
        BuiltIn = 3,
        ExtranetUser = 2,
        GlobalGroup = 5,
        InvitedUser = 7,
        LdapGroup = 8,
        LdapUser = 9,
        LocalGroup = 1,
        MaxValue = 9,
        MinValue = 1,
        WindowsUser = 4
    }
}
