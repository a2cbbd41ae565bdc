/*
 * Scheduled job that takes the distinct user and group names referenced in the data layer and
 * looks each one up through the security provider. Names that no longer resolve are removed, and
 * each removal is reported in the returned message. User removal runs only when a replacement
 * username is configured; groups are always checked.
 */
using System;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using ImageStoreNET.CMS.Data;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Scheduler{
	[ScheduledPlugIn(DisplayName = "ImageVault_UserGroupSynchronization", Description = "Checks the ImageVault system for referenses to users that has been removed", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_UserGroupSynchronization")]

	public class UserAndGroupSynchronizerJob
{
		 


		public static string Execute()
		{
			string msg = "Users and groups synchronized OK";
			if (string.IsNullOrEmpty(DataFactory.Instance.UserAccountReplacementUsername))
			{
				msg = "Groups synchronized OK.<br>Users was skipped because a replacement username for user accounts was not set";
			}
			// Taking the length after the starting message is chosen lets the final check tell
			// whether any removal line was appended.
			int msgLength = msg.Length;
			string[] userNames;
			string[] groupNames;
			DataFactory.Instance.GetDistinctUserAndGroupIDs(out userNames, out groupNames);
			
			
			if (!string.IsNullOrEmpty(DataFactory.Instance.UserAccountReplacementUsername) && userNames != null)
			{
				foreach (string un in userNames)
				{
					User user = DataFactory.Instance.ISecurity.GetUser(un);
					if (user == null)
					{
                        // A missing name is removed only when the provider's prefix is empty or
                        // the name starts with it; other names are left alone.
                        if (DataFactory.Instance.ISecurity.UserPrefix() == "" || un.StartsWith(DataFactory.Instance.ISecurity.UserPrefix()))
                        {
                            DataFactory.Instance.RemoveUser(un);
                            msg = msg + ".<br />User with username " + un + " was not found";
                        }
					}
					user = null;
				}
			}

			if (groupNames != null)
			{
				foreach (string gn in groupNames)
				{
					// Groups are resolved with the same GetUser call used for users.
					User grp = DataFactory.Instance.ISecurity.GetUser(gn);
					if (grp == null)
					{
                        if (DataFactory.Instance.ISecurity.UserPrefix() == "" || gn.StartsWith(DataFactory.Instance.ISecurity.UserPrefix()))
                        {
                            DataFactory.Instance.RemoveGroup(gn);
                            msg = msg + ".<br />Group with groupname " + gn + " was not found";
                        }
					}
					grp = null;
				}
			}

			if (msg.Length == msgLength)
			{
				msg = msg + ". <br />No changes was made to the system.";
			}
			return msg;
		}
    }
}
