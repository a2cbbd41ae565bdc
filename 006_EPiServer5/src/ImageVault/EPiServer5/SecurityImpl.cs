/*
 * Adapts ASP.NET membership and roles and EPiServer's principal handling to the ISecurity
 * contract, so callers see users and roles alike as User objects in UserLists. Incoming names may
 * carry a configured user prefix, which is cut out before membership or role lookups. Role checks
 * run against the current EPiServer principal, while user lookups go to the membership provider
 * and fall back to role names. The class also tests an EPiServer Create+ license by loading a key
 * embedded in the EPiServer assembly and checking selected restriction types.
 */
using System;
using System.Collections.Generic;
using Se.AlteTec.Web;
using log4net;
using System.Web.Security;
using ImageStoreNET.EPiServer5.Data;
using ImageStoreNET.CMS.Data;
using System.Diagnostics;
using EPiServer.Configuration;
using EPiServer;
using System.Security.Principal;
using ImageStoreNET.Classes.Data;
using EPiServer.Profile;
using System.Security.Cryptography;
using System.Globalization;
using System.IO;
using System.Reflection;
using ElektroPost.Licensing;


namespace ImageVault.EPiServer5 {
    public class SecurityImpl : ImageStoreNET.CMS.EPiServerInterfaces.ISecurity {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SecurityImpl));

        /// <summary>
        /// Both prefixes are read lazily from the data factory and cached per instance; a null
        /// result is not cached and is fetched again on the next call.
        /// </summary>
        private string _userPrefix;
        private string _sitePrefix;

        public string UserPrefix() {
            if (_userPrefix == null) {
                _userPrefix = ImageStoreNET.Classes.Data.DataFactory.Instance.UserPrefix;
            }
            return _userPrefix;
        }

        public string SitePrefix() {
            if (_sitePrefix == null) {
                _sitePrefix = ImageStoreNET.Classes.Data.DataFactory.Instance.SitePrefix;
            }
            return _sitePrefix;
        }

        /// <summary>
        /// Returns true on the first entry whose name, with the user prefix removed, is a role of
        /// the current principal. With prefix "p:" and entry "p:Editors", IsInRole("Editors") is
        /// asked. An empty list gives false.
        /// </summary>
        public bool IsCurrentUserInRole(UserList groupList) {
            IPrincipal princip = EPiServer.Security.PrincipalInfo.CurrentPrincipal;

            if (_log.IsDebugEnabled) _log.Debug(princip.Identity.Name);
            foreach (User currUser in groupList) {
                string role;
                if (UserPrefix() == "") {
                    role = currUser.Name;
                }
                else {
                    // Replace removes every occurrence of the prefix, not only a leading one.
                    role = currUser.Name.Replace(UserPrefix(), "");
                }

                if (princip.IsInRole(role)) {
                    if (_log.IsDebugEnabled) _log.Debug(princip.Identity.Name + " is in role " + role);
                    return true;
                }
                else {
                    if (_log.IsDebugEnabled) _log.Debug(princip.Identity.Name + " is NOT in role " + role);
                }
            }
            return false;
        }

        /// <summary>
        /// A principal with a null or empty name is mapped to the anonymous role user, not to a
        /// user with a blank name.
        /// </summary>
        public User CurrentUser() {
            if (string.IsNullOrEmpty(EPiServer.Security.PrincipalInfo.Current.Name))
                return this.Anonymous();
            return new UserImpl(EPiServer.Security.PrincipalInfo.Current.Name);
        }

        /// <summary>
        /// Anonymous user
        /// </summary>
        public User Anonymous() {
            return new UserImpl(EPiServer.Security.AnonymousRole.RoleName);
        }

        /// <summary>
        /// System user 
        /// </summary>
        public User SystemUser() {
            return new UserImpl("SYSTEM");
        }
        /// <summary>
        /// Import user 
        /// </summary>
        public User ImportUser() {
            return new UserImpl("IMPORT");
        }

        /// <summary>
        /// Everyone
        /// </summary>
        public User Everyone() {
            return new UserImpl(EPiServer.Security.EveryoneRole.RoleName, false);
        }

        /// <summary>
        /// Builds a display-only placeholder, so "bob" becomes "Unknown user [bob]". No lookup is
        /// made.
        /// </summary>
        public User GetUnknownUser(string username) {
            return new UserImpl("Unknown user [" + username + "]");
        }

        /// <summary>
        ///  Get user by name
        /// </summary>
        public User GetUser(string name) {
            if (_log.IsDebugEnabled) _log.Debug("name=" + name);

            string tmpName;
            if (UserPrefix() == "") {
                tmpName = name;
            }
            else {
                tmpName = name.Replace(UserPrefix(), "");
            }

            if (_log.IsDebugEnabled) _log.Debug("tmpName=" + tmpName+", UserPrefix()="+UserPrefix());

            IPrincipal principal;
            User result;
            principal = EPiServer.Security.PrincipalInfo.CreatePrincipal(tmpName);
            if (_log.IsDebugEnabled) _log.Debug("principal=" + principal.Identity.Name);
            result = this.GetUser(principal);
            if (result == null && Roles.RoleExists(tmpName)) {
                if (_log.IsDebugEnabled) _log.Debug("Returning role " + tmpName);
                result = new UserImpl(tmpName, false);
            }
            return result;
        }


        /// <summary>
        /// Returns null only when the membership provider has no user and the name is neither the
        /// Everyone nor the Anonymous role name, so those two built-in names always produce a user.
        /// </summary>
        public User GetUser(IPrincipal principal) {
            if (_log.IsDebugEnabled) _log.Debug("principal.Identity.Name="+principal.Identity.Name);
            System.Web.Security.MembershipUser currUser;
            try {
                currUser = Membership.GetUser(principal.Identity.Name);
            } catch (System.ArgumentException ex) {
                if (principal.Identity.Name.Contains("\\")) {
                    currUser = Membership.GetUser(principal.Identity.Name.Substring(principal.Identity.Name.LastIndexOf("\\")+1));
                } else
                    throw ex;
            }

            if (currUser == null && 
                !EPiServer.Security.EveryoneRole.RoleName.Equals(principal.Identity.Name) && 
                !EPiServer.Security.AnonymousRole.RoleName.Equals(principal.Identity.Name))
            {
                if (_log.IsDebugEnabled) _log.Debug("MembershipUser is null after calling Membership.GetUser(principal.Identity.Name), principal.Identity.Name=" + principal.Identity.Name);
                return null;
            }
            if (_log.IsDebugEnabled) _log.Debug("Return new User " + principal.Identity.Name);
            // The returned user keeps the full principal name, domain part included, even when the
            // lookup used the shortened name.
            return new UserImpl(principal.Identity.Name);
        }


        /// <summary>
        /// Returns all roles for username
        /// </summary>        
        public UserList GetUserRoles(string username) {
            UserList retVal = new UserList();

            string tmpName = username;
            if (!string.IsNullOrEmpty(UserPrefix())) {
                tmpName = username.Replace(UserPrefix(), "");
            }

            foreach (string role in Roles.GetRolesForUser(tmpName)) {
                retVal.Add(new UserImpl(role, false));
            }

            if (!retVal.Contains(EPiServer.Security.EveryoneRole.RoleName))
                retVal.Add(Everyone());
            
            return retVal;
        }

        /// <summary>
        /// Returns all users in the role
        /// </summary>
        /// <param name="ivGroup">ivGroup name</param>
        public UserList GetUsersForGroup(string ivGroup) {
            UserList retVal = new UserList();
            string[] list = Roles.GetUsersInRole(ivGroup);
            foreach (string user in list) {
                retVal.Add(new UserImpl(user));
            }
            return retVal;
        }

        /// <summary>
        /// Get all users
        /// </summary>
        public UserList GetAll() {
            UserList retVal = new UserList();
            retVal.AddRange(this.GetAll(UserType.AnyUserSid));
            retVal.AddRange(this.GetAll(UserType.AnyGroupSid));
            return retVal;
        }

        /// <summary>
        /// Get all users or roles of type userType
        /// </summary>
        public UserList GetAll(UserType userType) {
            UserList retVal = new UserList();
            switch (userType) {
                case UserType.AnyUserSid:MembershipUserCollection users = Membership.GetAllUsers();
                    foreach (MembershipUser currUser in users) {
                        retVal.Add(new UserImpl(currUser));
                    }
                    break;

                case UserType.AnyGroupSid:
                    string[] roles = Roles.GetAllRoles();
                    foreach (string role in roles)
                        retVal.Add(new UserImpl(role, false));
                    break;
                default:
                    throw new NotImplementedException("GetAll is not implemented for UserType =" + userType);
            }
            return retVal;

        }

        /// <summary>
        /// Searches for users with usernames/emails that matches specified search fields
        /// If a field value is null it will not be included in search criterias
        /// </summary>        
        public UserList Search(UserType type, bool builtin, string userName, string firstName, string lastName, string email, string company) {
            UserList retval = new UserList();
            if (email != null) {
                MembershipUserCollection usersByEmail = Membership.FindUsersByEmail(email);
                foreach (MembershipUser curr in usersByEmail) {
                    retval.Add(this.GetUser(curr.UserName));
                }
            }

            if (userName != null) {
                MembershipUserCollection usersByUserName = Membership.FindUsersByName(userName);
                foreach (MembershipUser curr in usersByUserName) {
                    retval.Add(this.GetUser(curr.UserName));
                }
            }
            return retval;
        }

        #region ISecurity Members

        /// <summary>
        /// Holds the Everyone role followed by the anonymous role, the two identities that apply
        /// without a login.
        /// </summary>
        public UserList GetAnonymousList() {
            return new UserList { this.Everyone(), this.Anonymous() };
        }

        #endregion

        #region ISecurity Members


        public bool IsCurrentUserAuthenticated() {
            return EPiServer.Security.PrincipalInfo.Current.Principal.Identity.IsAuthenticated;
        }

        #endregion

        #region ISecurity Members


        public bool ValidateUser(string username, string password) {
            return Membership.ValidateUser(username, password);
        }

        /// <summary>
        /// The forms authentication cookie is set only after the provider accepts the credentials.
        /// It is non-persistent, so it ends with the browser session.
        /// </summary>
        public bool LoginUser(string username, string password) {
            if (this.ValidateUser(username, password)) {
                FormsAuthentication.SetAuthCookie(username, false);
                return true;
            } else
                return false;
        }

        #endregion


        #region ISecurity Members


        /// <summary>
        /// Icon paths sit under the configured root folder, for example RootDir() +
        /// "App_Themes/Default/Images/SecurityTypes/Role.gif" for a group. Other types throw.
        /// </summary>
        public string GetUserIcon(UserType userType) {
            ConfigImpl config = new ConfigImpl();
            string baseFolder = config.RootDir() + "App_Themes/Default/Images/SecurityTypes/";
            switch (userType) {
                case UserType.AnyUserSid: return baseFolder + "User.gif";
                case UserType.AnyGroupSid: return baseFolder + "Role.gif";
                default:
                    throw new NotImplementedException("GetUserIcon(UserType) is not implemented for UserType " + userType);
            }
        }

        #endregion


        #region ISecurity Members

        public string GetImageFolderPath() {
            return "/imagestorenet/Images/";
        }

        #endregion

        /// <summary>
        /// Gives the culture name of the current UI thread, such as "en-US", not a value stored in
        /// the user's profile.
        /// </summary>
        public string GetCurrentUserLanguage() {
            return System.Globalization.CultureInfo.CurrentUICulture.Name;
        }


        #region ISecurity Members




        /// <summary>
        /// A missing license, or any exception while loading or checking it, is logged where thrown
        /// and gives false.
        /// </summary>
        public bool HasValidEPiCreateLicense() {
            try {
                LicenseData epiLicense = GetCreateLicense();
                if (epiLicense == null) {
                    return false;
                }
                // Each restriction fails only if it has entries of the MAC, IP or valid-to types
                // and none of them validates. A restriction with a failing MAC entry and a passing
                // IP entry is accepted, because the loop stops at the first success. Restrictions
                // without such entries leave valid null and are accepted.
                foreach (Restriction r in epiLicense.Restrictions) {
                    bool? valid = null;
                    foreach (RestrictionEntry re in r.Entries) {
                        if ((re).GetType() == typeof(ElektroPost.Licensing.RestrictionTypes.MACRestriction) ||
                        (re).GetType() == typeof(ElektroPost.Licensing.RestrictionTypes.IPRestriction) ||
                        (re).GetType() == typeof(ElektroPost.Licensing.RestrictionTypes.ValidToRestriction)) {
                            try {
                                re.Validate();
                                valid = true;
                                break;
                            } catch {
                                valid = false;
                                // ignore as we accept 1) no restriction, 2) 1...n restrictions where 1...n is successfully validated if they exist
                            }
                        }
                    }
                    // Valid is reset for each restriction, so one failed restriction makes the
                    // whole license invalid.
                    if (valid.HasValue && !valid.Value) {
                        return false;
                    }
                }
                return true;

            } catch (Exception ex) {
                _log.Error("Error validating Create+ license", ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the name, the license number and three metadata values of the Create+ license
        /// into the licensing type used elsewhere. A non-numeric LicenseNumber makes Int32.Parse
        /// throw.
        /// </summary>
        public Se.AlteTec.License.LicenseData GetEPiLicenseData() {
            Se.AlteTec.License.LicenseData licensedata = new Se.AlteTec.License.LicenseData();
            LicenseData epiLicense = GetCreateLicense();
            licensedata.Name = epiLicense.Name;
            licensedata.LicenseId = Int32.Parse(epiLicense.MetaData["LicenseNumber"]);
            licensedata.MetaData.Clear();
            licensedata.MetaData.Add("LicenseType", epiLicense.MetaData["LicenseType"]);
            licensedata.MetaData.Add("LicensedCompany", epiLicense.MetaData["LicensedCompany"]);
            licensedata.MetaData.Add("LicensedTo", epiLicense.MetaData["LicensedTo"]);

            // The restrictions list is emptied, so the copy carries no restrictions from the new
            // LicenseData object.
            licensedata.Restrictions.InnerList.Clear();

            return licensedata;
        }

        #endregion

        /// <summary>
        /// Reads the RSA public key XML embedded in the EPiServer assembly, then loads and verifies
        /// the named license file with it.
        /// </summary>
        private LicenseData GetCreateLicense() {
            Assembly ass = Assembly.Load("EPiServer");
            StreamReader reader = new StreamReader(ass.GetManifestResourceStream("EPiServer.Resources.licensekey.LicensePublicKey.xml"), true);

            RSA publicKey;
            string publicKeyXml = reader.ReadToEnd();
            reader.Close();
            // The machine key store is used so the provider needs no loaded user profile, as under
            // a service account in IIS.
            publicKey = (RSA)new RSACryptoServiceProvider(new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore });
            publicKey.FromXmlString(publicKeyXml);

            return LicenseData.Load("EPiServerCreate.config", "EPiServerCreate+", publicKey);
        }

    }
}
