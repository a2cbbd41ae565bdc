// Stand-in for EPiServer CMS 4.6/5 (not the real product): the membership and role providers of the site's users
// and their groups, which the site's web.config names (system.web/membership, system.web/roleManager). The users
// come from the site's settings: web.config's forms credentials hold their names and passwords, and the setting
// EPsUserGroups.<user name> the groups (comma separated) each is in; the directory of users and groups (Sid) holds
// them from its start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Web.Configuration;
using System.Web.Security;
using EPiServer.DataAbstraction;

namespace EPiServer.Security
{
	/// <summary>
	/// Validates the site's users against the forms credentials of web.config; gives them as membership users.
	/// </summary>
	public class SidMembershipProvider : MembershipProvider
	{
		private string _applicationName = "/";

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(String.IsNullOrEmpty(name) ? "SidMembershipProvider" : name, config);
			if (config != null && !String.IsNullOrEmpty(config["applicationName"]))
			{
				_applicationName = config["applicationName"];
			}
		}

		/// <summary>
		/// Adds the users of the forms credentials to the directory, in the groups of their EPsUserGroups setting (groups
		/// missing there are added as local groups). Called as the directory starts.
		/// </summary>
		internal static void LoadSiteUsers()
		{
			FormsAuthenticationCredentials credentials = Credentials;
			if (credentials == null)
			{
				return;
			}
			foreach (FormsAuthenticationUser user in credentials.Users)
			{
				if (Sid.Load(user.Name) != null)
				{
					continue;
				}
				UserSid sid = new UserSid(0, SecurityIdentityType.ExtranetUser, user.Name, user.Name);
				string groups = ConfigurationManager.AppSettings["EPsUserGroups." + user.Name] ?? String.Empty;
				foreach (string groupName in groups.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					GroupSid group = GroupSid.Load(groupName.Trim());
					if (group == null)
					{
						group = new GroupSid(0, SecurityIdentityType.LocalGroup, groupName.Trim(), groupName.Trim());
						group.Save();
					}
					sid.AddToGroup(group);
				}
				sid.Save();
			}
		}

		private static FormsAuthenticationCredentials Credentials
		{
			get
			{
				AuthenticationSection section;
				try
				{
					section = WebConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
				}
				catch (ConfigurationException)
				{
					return null;
				}
				return section == null ? null : section.Forms.Credentials;
			}
		}

		public override bool ValidateUser(string username, string password)
		{
			if (String.IsNullOrEmpty(username) || password == null || UserSid.Load(username) == null)
			{
				return false;
			}
			return FormsAuthentication.Authenticate(username, password);
		}

		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			UserSid sid = UserSid.Load(username);
			return sid == null ? null : ToMembershipUser(sid);
		}

		public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			UserSid sid = providerUserKey is int ? UserSid.Load((int)providerUserKey) : null;
			return sid == null ? null : ToMembershipUser(sid);
		}

		public override string GetUserNameByEmail(string email)
		{
			foreach (Sid sid in Sid.List(SecurityIdentityType.User))
			{
				UserSid user = sid as UserSid;
				if (user != null && String.Compare(user.Email, email, true) == 0)
				{
					return user.Name;
				}
			}
			return null;
		}

		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			return FindUsers(null, pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			return FindUsers(usernameToMatch, pageIndex, pageSize, out totalRecords);
		}

		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			MembershipUserCollection users = new MembershipUserCollection();
			string name = GetUserNameByEmail(emailToMatch);
			if (name != null)
			{
				users.Add(ToMembershipUser(UserSid.Load(name)));
			}
			totalRecords = users.Count;
			return users;
		}

		/// <summary>
		/// The users whose names contain the text (all for null), a page of them.
		/// </summary>
		private MembershipUserCollection FindUsers(string name, int pageIndex, int pageSize, out int totalRecords)
		{
			MembershipUserCollection users = new MembershipUserCollection();
			totalRecords = 0;
			foreach (Sid sid in Sid.List(SecurityIdentityType.User))
			{
				if (name != null && sid.Name.IndexOf(name.Trim('%'), StringComparison.OrdinalIgnoreCase) < 0)
				{
					continue;
				}
				if (totalRecords >= pageIndex * pageSize && totalRecords < (pageIndex + 1) * pageSize)
				{
					users.Add(ToMembershipUser((UserSid)sid));
				}
				totalRecords++;
			}
			return users;
		}

		private MembershipUser ToMembershipUser(UserSid sid)
		{
			return new MembershipUser(Name, sid.Name, sid.ID, sid.Email, null, sid.Description, true, false,
				DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
		}

		public override string ApplicationName
		{
			get { return _applicationName; }
			set { _applicationName = value; }
		}

		public override bool EnablePasswordReset
		{
			get { return false; }
		}

		public override bool EnablePasswordRetrieval
		{
			get { return false; }
		}

		public override int MaxInvalidPasswordAttempts
		{
			get { return 0; }
		}

		public override int MinRequiredNonAlphanumericCharacters
		{
			get { return 0; }
		}

		public override int MinRequiredPasswordLength
		{
			get { return 0; }
		}

		public override int PasswordAttemptWindow
		{
			get { return 0; }
		}

		public override MembershipPasswordFormat PasswordFormat
		{
			get { return MembershipPasswordFormat.Clear; }
		}

		public override string PasswordStrengthRegularExpression
		{
			get { return String.Empty; }
		}

		public override bool RequiresQuestionAndAnswer
		{
			get { return false; }
		}

		public override bool RequiresUniqueEmail
		{
			get { return false; }
		}

		public override int GetNumberOfUsersOnline()
		{
			return 0;
		}

		// The users are the site's settings: they are changed in web.config, not through the provider.
		public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override void UpdateUser(MembershipUser user)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override string GetPassword(string username, string answer)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override string ResetPassword(string username, string answer)
		{
			throw new NotSupportedException("The users are set in web.config");
		}

		public override bool UnlockUser(string userName)
		{
			throw new NotSupportedException("The users are set in web.config");
		}
	}

	/// <summary>
	/// Gives the groups of the directory as roles (EPiServer 5 asks ASP.NET's Roles): a user's roles are the groups its
	/// UserSid is in.
	/// </summary>
	public class SidRoleProvider : RoleProvider
	{
		private string _applicationName = "/";

		public override string ApplicationName
		{
			get { return _applicationName; }
			set { _applicationName = value; }
		}

		public override string[] GetRolesForUser(string username)
		{
			List<string> roles = new List<string>();
			UserSid user = UserSid.Load(username);
			if (user != null)
			{
				foreach (Sid group in user.MemberOfGroups)
				{
					roles.Add(group.Name);
				}
			}
			return roles.ToArray();
		}

		public override bool IsUserInRole(string username, string roleName)
		{
			foreach (string role in GetRolesForUser(username))
			{
				if (String.Compare(role, roleName, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		public override bool RoleExists(string roleName)
		{
			return GroupSid.Load(roleName) != null;
		}

		public override string[] GetAllRoles()
		{
			List<string> roles = new List<string>();
			foreach (Sid group in Sid.List(SecurityIdentityType.AnyGroupSid))
			{
				roles.Add(group.Name);
			}
			return roles.ToArray();
		}

		public override string[] GetUsersInRole(string roleName)
		{
			List<string> users = new List<string>();
			GroupSid group = GroupSid.Load(roleName);
			if (group != null)
			{
				foreach (Sid user in group.GroupMembers)
				{
					users.Add(user.Name);
				}
			}
			return users.ToArray();
		}

		// The groups are the site's settings: they are changed in web.config, not through the provider.
		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			throw new NotSupportedException("The groups are set in web.config");
		}

		public override void CreateRole(string roleName)
		{
			throw new NotSupportedException("The groups are set in web.config");
		}

		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			throw new NotSupportedException("The groups are set in web.config");
		}

		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			throw new NotSupportedException("The groups are set in web.config");
		}

		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			throw new NotSupportedException("The groups are set in web.config");
		}
	}
}
