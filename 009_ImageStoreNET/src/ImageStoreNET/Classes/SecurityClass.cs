/*
 * Adapts an EPiServer UnifiedPrincipal to ISecurityClass and checks group membership by name.
 */
using System;
using System.Security.Principal;
using EPiServer.Security;

namespace ImageStoreNET.Classes
{
	public class SecurityClass : ISecurityClass
	{
    private UnifiedPrincipal user = null;

    public UnifiedPrincipal UnifiedPrincipal
    {
      get { return user; }
    }

		public SecurityClass( IPrincipal User )
		{
			// A principal of any other type leaves user null, and the properties below read user
			// without a check, so callers must pass a UnifiedPrincipal.
			this.user = User as UnifiedPrincipal;
		}

    public bool IsAutenticated
    {
      get { return user.Identity.IsAuthenticated; }
    }
    public string Username
    {
      get { return user.Identity.Name; }
    }
    public string[] GroupList
    {
      get { return user.GroupList; }
    }

    public bool IsUserOfGroup(ImageVaultGroups group)
    {
      // Underscores become spaces, so ImageVault_Admins is compared as "ImageVault Admins" with a
      // case-sensitive CompareTo.
      string searchster = group.ToString().Replace("_", " ");

      for ( int norm=0; norm<GroupList.Length; norm++ )
      {
        if ( searchster.CompareTo(GroupList[norm]) == 0 )
        {
          return true;
        }
      }
      return false;
    }
	}
}
