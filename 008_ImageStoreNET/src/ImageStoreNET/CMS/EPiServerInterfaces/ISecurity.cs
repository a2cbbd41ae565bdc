/*
 * Declares the user and group directory: the current user; fixed identities such as anonymous,
 * everyone, system and import; lookups by name or principal; role and group membership; listing
 * and searching by UserType; credential checks and login; the current user's language; and license
 * data. Search filters on one UserType plus a builtin flag and five text fields.
 */
using System.Security.Principal;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.License;

namespace ImageStoreNET.CMS.EPiServerInterfaces {
    public interface ISecurity {
        bool IsCurrentUserInRole(UserList groupList);
        User CurrentUser();
        User Anonymous();
        User Everyone();
        User SystemUser();
        User ImportUser();
        User GetUnknownUser(string username);
        User GetUser(string username);
        User GetUser(IPrincipal principal);
        UserList GetUserRoles(string username);
        UserList GetUsersForGroup(string ivGroup);
        UserList GetAll();
        UserList GetAll(UserType userType);
        UserList Search(UserType type, bool builtin, string userName, string firstName, string lastName, string email, string company);
        UserList GetAnonymousList();
        string GetUserIcon(UserType userType);
        bool IsCurrentUserAuthenticated();
        bool ValidateUser(string username, string password);
        bool LoginUser(string username, string password);
        string GetImageFolderPath();
        string SitePrefix();
        string UserPrefix();
        string GetCurrentUserLanguage();
        bool HasValidEPiCreateLicense();
        LicenseData GetEPiLicenseData();
    }
}
