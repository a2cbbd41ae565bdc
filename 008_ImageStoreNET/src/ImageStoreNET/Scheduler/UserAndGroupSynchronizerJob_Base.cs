/*
 * Scheduled job step that removes users and groups that album roles reference but the security
 * provider no longer finds. It returns an HTML message describing the outcome. Users are checked
 * only when a replacement username is configured, while groups are checked every time.
 */
using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Scheduler
{
  public class UserAndGroupSynchronizerJobBase
  {
    public static string Execute()
    {
      string msg = "Users and groups synchronized OK";
      if (String.IsNullOrEmpty(DataFactory.Instance.UserAccountReplacementUsername))
      {
        msg = "Groups synchronized OK.<br>Users was skipped because a replacement username for user accounts was not set";
      }

      // Baseline length. If nothing is appended after this point, the message later gains a
      // no-changes note.
      int msgLength = msg.Length;

      // get all distinct user and group ids used in album roles in the system.
      String[] userIds;
      String[] groupIds;
      DataFactory.Instance.GetDistinctUserAndGroupIDs(out userIds, out groupIds);

      // check if they still exist
      if (!String.IsNullOrEmpty(DataFactory.Instance.UserAccountReplacementUsername))
      {
        if (userIds != null)
        {
          foreach (String id in userIds)
          {
            if (DataFactory.Instance.ISecurity.GetUser(id) == null)
            {
              // An empty prefix lets any missing id be removed; otherwise only ids that start with
              // the prefix are removed.
              if (DataFactory.Instance.ISecurity.UserPrefix() == "" || id.StartsWith(DataFactory.Instance.ISecurity.UserPrefix()))
              {
                DataFactory.Instance.RemoveUser(id);
                msg += ".<br />User with username " + id + " was not found";
              }
            }
          }
        }
      }

      if (groupIds != null)
      {
        foreach (String id in groupIds)
        {
          if (DataFactory.Instance.ISecurity.GetUser(id) == null)
          {
            if (DataFactory.Instance.ISecurity.UserPrefix() == "" || id.StartsWith(DataFactory.Instance.ISecurity.UserPrefix()))
            {
              DataFactory.Instance.RemoveGroup(id);
              msg += ".<br />Group with groupname " + id + " was not found";
            }
          }
        }
      }

      // Equal length means no removal text was appended.
      if (msg.Length == msgLength)
      {
        msg = msg + ". <br />No changes was made to the system.";
      }

      return msg;
    }

  }
}
