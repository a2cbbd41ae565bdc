// Stand-in for the Win32 Security library (Microsoft.Win32.Security, a Windows-only wrapper of the ACL functions): the one
// call the installer makes, giving an account all rights to a folder. On Windows it adds the access rule through
// System.Security.AccessControl; elsewhere there are no ACLs and the folder is opened to everyone with chmod 0777.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Microsoft.Win32.Security
{
	public class SecurityUtil
	{
		[DllImport("libc", SetLastError = true)]
		private static extern int chmod(string path, uint mode);

		/// <summary>
		/// Gives the account (e.g. "EveryOne") full control of the folder, inherited by what it holds.
		/// </summary>
		public static void AddAllRightsForSidToFolder(string accountName, string folderName)
		{
			if (!Directory.Exists(folderName))
			{
				throw new DirectoryNotFoundException("The folder " + folderName + " does not exist.");
			}
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				if (chmod(folderName, Convert.ToUInt32("777", 8)) != 0)
				{
					throw new IOException("Could not set the rights of " + folderName + " (errno " + Marshal.GetLastWin32Error() + ").");
				}
				return;
			}
			DirectorySecurity security = Directory.GetAccessControl(folderName);
			security.AddAccessRule(new FileSystemAccessRule(new NTAccount(accountName), FileSystemRights.FullControl,
				InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
			Directory.SetAccessControl(folderName, security);
		}
	}
}
