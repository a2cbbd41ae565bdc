/*
 * Contract for reading a user's authentication state, name and group names.
 */
namespace ImageStoreNET.Classes
{
	public interface ISecurityClass
	{
    bool IsAutenticated {get;}
    string Username {get;}
    string[] GroupList {get;}
	}

  public enum ImageVaultGroups
  {
    ImageVault_Editors,
    ImageVault_Admins
  }
}
