/*
 * Maps ImageVault's user and group model onto EPiServer security identities (Sids), wrapping each
 * Sid it finds in a UserImpl. Name-based lookups first strip the site's user prefix, which is read
 * once from the data factory and cached per instance. Anonymous and Everyone are both picked from
 * EPiServer's anonymous Sid list, and GetUserRoles always adds Everyone, so role checks and
 * lookups depend on that list. The current user is reloaded from the current principal's Sid on
 * every access.
 */
using System;
using System.Web;
using ImageStoreNET.Classes.Data;

namespace ImageVault.EPiServer4
{
	/// <summary>
	/// Summary description for SecurityImpl.
	/// </summary>
	public class SecurityImpl : ImageStoreNET.CMS.EPiServerInterfaces.ISecurity
	{
		/// <summary>
		/// Null means not yet read. Once fetched from the data factory, the value is kept for the
		/// life of this instance, including an empty prefix.
		/// </summary>
		private string _userPrefix;
		private string _sitePrefix;
		#region ISecurity Members

		public string UserPrefix()
		{
			if (_userPrefix == null)
			{
				_userPrefix = ImageStoreNET.Classes.Data.DataFactory.Instance.UserPrefix;
			}
			return _userPrefix;
		}

		public string SitePrefix()
		{
			if (_sitePrefix == null)
			{
				_sitePrefix = ImageStoreNET.Classes.Data.DataFactory.Instance.SitePrefix;
			}
			return _sitePrefix;
		}

		public bool IsCurrentUserInRole(ImageStoreNET.CMS.Data.UserList groupList) 
		{
			// Falls back to the anonymous role name when the principal has no user Sid. Because
			// GetUserRoles always adds Everyone, a groupList that contains Everyone matches every
			// caller.
			ImageStoreNET.CMS.Data.UserList roles = GetUserRoles(CurrentUserSid == null ? EPiServer.Security.AnonymousRole.RoleName : CurrentUserSid.Name);
			foreach (ImageStoreNET.CMS.Data.User role in roles)
				if (groupList.Contains(role)) 
				{
					return true;
				}
			return false;
		}

		public ImageStoreNET.CMS.Data.User CurrentUser() 
		{
			// Anonymous() is used when the principal's Sid does not load as a user Sid.
			return CurrentUserSid == null ? Anonymous() : new Data.UserImpl(CurrentUserSid.ID);
		}

		public ImageStoreNET.CMS.Data.User Anonymous() 
		{
			// Returns the first anonymous Sid that is a user or is named after the anonymous role,
			// or null if none qualifies.
			int[] ids = EPiServer.Security.AccessControlList.AnonymousSidList;
			foreach (int id in ids) 
			{
				EPiServer.DataAbstraction.Sid sid = EPiServer.DataAbstraction.Sid.Load(id);
				if (sid is EPiServer.DataAbstraction.UserSid || sid.Name == EPiServer.Security.AnonymousRole.RoleName) 
				{
					return new Data.UserImpl(sid.ID);
				}
			}
			return null;
		}

		public ImageStoreNET.CMS.Data.User SystemUser() 
		{
			// Built in memory with ID -1 instead of being loaded, so it stands for a fixed system
			// identity under the names given here.
			EPiServer.DataAbstraction.Sid sid = new EPiServer.DataAbstraction.UserSid(-1, EPiServer.Security.SecurityIdentityType.ExtranetUser, "ImageVaultSystemUser", "SYSTEM");
			return new Data.UserImpl(sid);
		}

		public ImageStoreNET.CMS.Data.User ImportUser() 
		{
			// Built the same way as SystemUser, with the import names.
			EPiServer.DataAbstraction.Sid sid = new EPiServer.DataAbstraction.UserSid(-1, EPiServer.Security.SecurityIdentityType.ExtranetUser, "ImageVaultImportUser", "IMPORT");
			return new Data.UserImpl(sid);
		}

        public ImageStoreNET.CMS.Data.User Everyone()
        {
            // Picks the first group Sid in the anonymous Sid list, or null when the list holds no
            // group.
            int[] ids = EPiServer.Security.AccessControlList.AnonymousSidList;
            foreach (int id in ids)
            {
                EPiServer.DataAbstraction.Sid sid = EPiServer.DataAbstraction.Sid.Load(id);
                if (sid is EPiServer.DataAbstraction.GroupSid)
                {
                    return new Data.UserImpl(sid);
                }
            }
            return null;
        }

		public ImageStoreNET.CMS.Data.User GetUnknownUser(string username) 
		{			
			if(UserPrefix() != ""  && username != "")
			{
				// Replace removes every occurrence of the prefix, not only a leading one. With the
				// prefix pre, preanna becomes anna.
				username = username.Replace(UserPrefix(), "");
			}			

			EPiServer.DataAbstraction.Sid sid = EPiServer.DataAbstraction.Sid.Load(username);
			// Wraps the name in an Unknown-type user Sid. It keeps the stored ID when the name
			// resolves and uses -1 otherwise, and the display text wraps the name in HTML markup.
			EPiServer.DataAbstraction.Sid unSid = new EPiServer.DataAbstraction.UserSid(
				null != sid ? sid.ID : -1,
				EPiServer.Security.SecurityIdentityType.Unknown,
				"Unknown user",
				"<i>Uknown user ["+username+"]</i>");
			return new Data.UserImpl(unSid);
		}


		/// <summary>
		/// Returns a user given his/hers username. 
		/// If not found the method returns the anonymous user.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public ImageStoreNET.CMS.Data.User GetUser(string name) 
		{
			//check username prefix and remove before getting user from user factory
			if(UserPrefix() != ""  && name != "")
			{
				name = name.Replace(UserPrefix(), "");
			}
            
			// Tries a user, then a group, then the Everyone and Anonymous names, and returns null
			// when none matches.
			EPiServer.DataAbstraction.UserSid usr = EPiServer.DataAbstraction.UserSid.Load(name);
            if (null != usr)
                return new Data.UserImpl(usr);

			EPiServer.DataAbstraction.GroupSid grp = EPiServer.DataAbstraction.GroupSid.Load(name);
            if (null != grp)
                return new Data.UserImpl(grp);            

            if (Everyone().Name.Equals(name))
                return Everyone();

            if (Anonymous().Name.Equals(name))
                return Anonymous();            
            
			return null;
		}

		public ImageStoreNET.CMS.Data.User GetUser(int id) 
		{			
			// Unlike the name-based overload, this tries only user and group Sids, not Everyone or
			// Anonymous.
			EPiServer.DataAbstraction.UserSid usr = EPiServer.DataAbstraction.UserSid.Load(id);
            if (null != usr)
                return new Data.UserImpl(usr);

            EPiServer.DataAbstraction.GroupSid grp = EPiServer.DataAbstraction.GroupSid.Load(id);
            if (null != grp)
                return new Data.UserImpl(grp);


			return null;
		}


		public ImageStoreNET.CMS.Data.User GetUser(System.Security.Principal.IPrincipal principal)
        {   
            // Same order as GetUser(string), but the principal's name is used without stripping
            // the user prefix.
            EPiServer.DataAbstraction.UserSid usr = EPiServer.DataAbstraction.UserSid.Load(principal.Identity.Name);
            if (null != usr)
                return new Data.UserImpl(usr);

            EPiServer.DataAbstraction.GroupSid grp = EPiServer.DataAbstraction.GroupSid.Load(principal.Identity.Name);
            if (null != grp)
                return new Data.UserImpl(grp);

            if (Everyone().Name.Equals(principal.Identity.Name))
                return Everyone();

            if (Anonymous().Name.Equals(principal.Identity.Name))
                return Anonymous();    

			return null;
		}

		/// <summary>
		/// Gets user roles. Does not return user id.
		/// </summary>
		/// <param name="username"></param>
		/// <returns></returns>
		public ImageStoreNET.CMS.Data.UserList GetUserRoles(string username)
		{
			//check username prefix and remove before getting user from user factory
			if(UserPrefix() != ""  && username != "")
			{
				username = username.Replace(UserPrefix(), "");
			}            

			ImageStoreNET.CMS.Data.UserList roles = new ImageStoreNET.CMS.Data.UserList();
			
			// Only a user Sid yields groups. A group name or an unknown name leaves the list
			// holding just Everyone.
			EPiServer.DataAbstraction.Sid folder = EPiServer.DataAbstraction.Sid.Load(username);
			if(folder is EPiServer.DataAbstraction.UserSid)
			{
				EPiServer.DataAbstraction.SidCollection groups = ((EPiServer.DataAbstraction.UserSid)folder).MemberOfGroups;
				for (int i = 0; i < groups.Count; i++) 
				{                
					roles.Add(new Data.UserImpl(groups[i]));
				}
			}
			// everyone are always included
			if (!roles.Contains(Everyone().Name))
				roles.Add(Everyone());

			return roles;
		}

		public ImageStoreNET.CMS.Data.UserList GetUsersForGroup(string ivGroup) 
		{
			ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();

			// An unknown group name gives an empty list rather than null.
			EPiServer.DataAbstraction.GroupSid group = EPiServer.DataAbstraction.GroupSid.Load(ivGroup);
			if (group != null) 
			{
				foreach(EPiServer.DataAbstraction.Sid s in group.GroupMembers)
					users.Add(new Data.UserImpl(s));
			}
			return users;
		}

		public ImageStoreNET.CMS.Data.UserList GetAll() 
		{
			// Every Sid that EPiServer lists, users and groups alike, is wrapped.
			EPiServer.DataAbstraction.SidCollection list = EPiServer.DataAbstraction.Sid.List();
			ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();

			foreach(EPiServer.DataAbstraction.Sid user in list)
				users.Add(new Data.UserImpl(user));

			return users;
		}

		public ImageStoreNET.CMS.Data.UserList GetAll(ImageStoreNET.CMS.Data.UserType userType) 
		{
            switch (userType)
            {
                case ImageStoreNET.CMS.Data.UserType.AnyGroupSid:
                    return GetAllGroups();
                case ImageStoreNET.CMS.Data.UserType.AnyUserSid:
                    return GetAllUsers();
                default:
                    // The cast keeps the numeric value, so each other UserType member must have
                    // the same value as the matching SecurityIdentityType member.
                    EPiServer.DataAbstraction.SidCollection list = EPiServer.DataAbstraction.Sid.List((EPiServer.Security.SecurityIdentityType)userType);
                    ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();
                    foreach (EPiServer.DataAbstraction.Sid user in list)
                        users.Add(new Data.UserImpl(user));
                    return users;
            }
		}

        private ImageStoreNET.CMS.Data.UserList GetAllUsers()
        {
            ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();
            EPiServer.DataAbstraction.SidCollection list = EPiServer.DataAbstraction.Sid.List(EPiServer.Security.SecurityIdentityType.User);
            foreach (EPiServer.DataAbstraction.Sid user in list)
                users.Add(new Data.UserImpl(user));
            return users;
        }

        private ImageStoreNET.CMS.Data.UserList GetAllGroups()
        {
            ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();
            // Groups are listed as EPiServer Role identities.
            EPiServer.DataAbstraction.SidCollection list = EPiServer.DataAbstraction.Sid.List(EPiServer.Security.SecurityIdentityType.Role);
            foreach (EPiServer.DataAbstraction.Sid user in list)
                users.Add(new Data.UserImpl(user));
            return users;
        }

		public ImageStoreNET.CMS.Data.UserList Search(ImageStoreNET.CMS.Data.UserType type, bool builtin, string userName, string firstName, string lastName, string email, string company) 
		{
			//check username prefix and remove before getting user from user factory
			if(UserPrefix() != ""  && userName != "")
			{
				userName = userName.Replace(UserPrefix(), "");
			}            

			ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();
			// Only userName has the prefix stripped. The other filters and the type cast are
			// passed on unchanged.
			EPiServer.DataAbstraction.SidCollection list = EPiServer.DataAbstraction.Sid.Search((EPiServer.Security.SecurityIdentityType)type, builtin, userName, firstName, lastName, email, company);
			foreach (EPiServer.DataAbstraction.Sid user in list)
				users.Add(new Data.UserImpl(user));
			return users;
		}

		public ImageStoreNET.CMS.Data.UserList GetAnonymousList() 
		{
			ImageStoreNET.CMS.Data.UserList users = new ImageStoreNET.CMS.Data.UserList();
			int[] ids = EPiServer.Security.AccessControlList.AnonymousSidList;
			foreach (int id in ids) 
			{
				// Unlike Anonymous and Everyone, this wraps every ID in the anonymous Sid list
				// with no filtering by type.
				users.Add(new Data.UserImpl(id));
			}
			return users;
		}


        private static EPiServer.DataAbstraction.UserSid CurrentUserSid
        {
            // Loads on each read with no caching, so a caller that reads it several times triggers
            // several loads. Callers in this class treat null as no signed-in user.
            get { return EPiServer.DataAbstraction.UserSid.Load(EPiServer.Security.UnifiedPrincipal.Current.Sid); }
        }

        public bool IsCurrentUserAuthenticated()
        {
            return EPiServer.Security.UnifiedPrincipal.Current.Identity.IsAuthenticated;
        }

        public string GetUserIcon(ImageStoreNET.CMS.Data.UserType userType)
        {
            // Icon URLs are the configured host URL followed by a path, and any other user type
            // throws.
            ConfigImpl group = new ConfigImpl();
			switch(userType)
			{
				case ImageStoreNET.CMS.Data.UserType.AnyUserSid:
                    return group.HostUrl() + "/util/images/SIDTypeNTUser.gif";
				case ImageStoreNET.CMS.Data.UserType.AnyGroupSid:
                    return group.HostUrl() + "/util/images/SIDTypeLocalGroup.gif";//globalgroup icon isn't working well in EPi cms 50, changed to localgroup icon
                default:
					throw new NotImplementedException("GetUserIcon(UserType) is not implemented for UserType " + userType);
			}
		}

        public string GetImageFolderPath()
        {
            return "Util/images/";
        }

        public string GetCurrentUserLanguage()
        {
            // Uses the user's own language when one is set. Otherwise it uses the site-wide
            // EPsLanguage setting, which becomes null if it is not a string.
            if (CurrentUserSid != null && !string.IsNullOrEmpty(CurrentUserSid.Language))
                return CurrentUserSid.Language;
            else
                return EPiServer.Global.EPConfig["EPsLanguage"] as string;
		}

        public bool ValidateUser(string username, string password)
        {
            // Delegates to the configured ASP.NET membership provider.
            return System.Web.Security.Membership.ValidateUser(username, password);
        }

        public bool LoginUser(string username, string password)
        {
            if (ValidateUser(username, password))
            {
                // Issues the forms authentication cookie only after validation succeeds. The false
                // argument makes it a session cookie that is not persisted.
                System.Web.Security.FormsAuthentication.SetAuthCookie(username, false);
                return true;
            }
            return false;
        }

        public bool HasValidEPiCreateLicense()
        {
            // Always reports that there is no license.
            return false;
        }

        public Se.AlteTec.License.LicenseData GetEPiLicenseData()
        {
            // Always returns null, so callers get no license object.
            return null;
        }


		#endregion
	}
}
