/*
 * Imports files dropped into a configured import folder. Each subfolder is treated as a username,
 * and its files are moved through the import user's temp area and handed to FinalizeUpload under
 * that user. ImportFolders walks folders recursively and returns an ImportStatus with the count
 * and error messages, which Execute turns into the scheduler message. Files placed directly in the
 * import folder itself are not picked up, since only its subdirectories are passed in.
 */
using System;
using System.IO;
using log4net;
using Se.AlteTec;
using ImageStoreNET.Classes.Data;
using EPiServer.PlugIn;
using ImageStoreNET.CMS.Data;
using EPiServer.Core;


namespace ImageStoreNET.Scheduler
{
	[ScheduledPlugIn(DisplayName = "ImageVault_ImportJob", Description = "Import files from a folder to ImageVault", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_ImportJob")]
	public class ImportJob
	{
		/// <summary>
		/// Accumulates results across the recursion; counts and errors from nested calls are merged
		/// into the caller's instance.
		/// </summary>
		private class ImportStatus
		{
			public int ImportedFiles = 0;
			public StringList Errors = new StringList();
		}

		public const string TEMPCATALOG = "ImportJob";

		/// <summary>
		/// Main method used by the EPi-sheduler to execute the job synchronously.
		/// </summary>
		/// <remarks>
		///		<para>This method must be static and have no parameters since it is used by the EPi-scheduler to execute this job.</para>
		/// </remarks>
		public static string Main()
		{
			return Execute();
		}

		/// <summary>
		/// Imports the files in the import folder.
		/// </summary>
		/// <remarks>
		///     <para>Loop through all subdirectories and import all files in the directories.
		///     Create a subdirectory for each EPiServer-user in the import-folder to import there users images</para>
		///		</remarks>
		/// <returns>A messageprompt which is used by the EPi-scheduler to show the result of the job.</returns>
		public static string Execute()
		{
			// now import files

			string msg = "ImportJob finished OK";
			string importFolder = DataFactory.Instance.ImportFolder;
			// A missing folder setting is treated as nothing to do and reports success.
			if (importFolder == null || importFolder.Length == 0)			
				return msg;
			

			DirectoryInfo importDir = new DirectoryInfo(importFolder);
			if (!importDir.Exists)
				return "Import folder \"" + importFolder + "\" could not be found.";

			ImportStatus result = ImportFolders(importDir.GetDirectories(), importDir, false);
			if (result.ImportedFiles > 0)			
				msg = msg + ". " + result.ImportedFiles + " files was imported";			
			if (result.Errors != null && result.Errors.Count > 0)
				msg = msg + ".<br>The following errors occured:<br>" + result.Errors.ToString("<br>");

			return msg;			
		}

		/// <summary>
		/// Top-level folder names are used as usernames as they stand. Below that, includeDomain is
		/// true, so the name is "parent\folder": import\CORP\jane gives "CORP\jane". Deeper levels
		/// keep using only the last two names, so import\a\b\c gives "b\c".
		/// </summary>
		private static ImportStatus ImportFolders(DirectoryInfo[] folders, DirectoryInfo baseDir, bool includeDomain)
		{
			ImportStatus result = new ImportStatus();
			FileInfo[] files;
			string username;
			User user;
			int numFileDeleteAccessDenied;
			FileInfo tempFileInfo;
		
			foreach (DirectoryInfo folder in folders)
			{
				files = folder.GetFiles();
				if (files.Length > 0)
				{		
					// Add files to Epi-Robj from server-folder
					if (includeDomain)
						username = folder.Parent.Name + "\\" + folder.Name;
					else
						username = folder.Name;

					user =  DataFactory.Instance.ISecurity.GetUser(username);
					// Files are imported only when the user is found and holds an upload-album
					// right value above zero. Otherwise, one error per folder names the reason.
					if (user != null && DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, user).Value > 0)
					{
						// Counts failures within this folder so that only the first one adds a
						// message; later failures are still counted but stay silent.
						numFileDeleteAccessDenied = 0;
						foreach (FileInfo fileIn in files)
						{
							// The import user's temp area is cleaned before each file, so every
							// file starts from a freshly cleaned catalog.
							MakeEmptyTempCatalog();

							tempFileInfo = DataFactory.Instance.GetTempFile(DataFactory.Instance.ImportUser, fileIn.Name);
							try
							{
								// A copy failure returns the partial result at once, so no further
								// files or folders in this run are processed.
								try 
								{
									fileIn.CopyTo(tempFileInfo.FullName);
								}
								catch (UnauthorizedAccessException)
								{
									result.Errors.Add("Access denied when copying " + fileIn.FullName + " to " + tempFileInfo.Directory.FullName);
									return result;
								}
								catch (Exception)
								{
									result.Errors.Add("Error copying " + fileIn.FullName + " to " + tempFileInfo.Directory.FullName);
									return result;
								}
							
								try 
								{
									// The read-only flag is cleared first because FileInfo.Delete
									// throws on read-only files.
									if ((fileIn.Attributes & FileAttributes.ReadOnly) > 0)
									{
										fileIn.Attributes &= (~FileAttributes.ReadOnly);
									}
									fileIn.Delete();
								}
								catch (UnauthorizedAccessException)
								{
									// If the source cannot be deleted, the file is skipped and not
									// finalized, leaving the original in place for a later run.
									if (numFileDeleteAccessDenied < 1)
										result.Errors.Add("Access denied removing file from " + fileIn.Directory.FullName);
									numFileDeleteAccessDenied++; 
									continue;
								}
								catch (Exception)
								{
									if (numFileDeleteAccessDenied < 1)
										result.Errors.Add("Error removing file from " + fileIn.Directory.FullName);
									numFileDeleteAccessDenied++; 
									continue;
								}			
							}
							catch (Exception ex)
							{
								if (numFileDeleteAccessDenied < 1)
									result.Errors.Add("Error importing file from " + fileIn.Directory.FullName + " (" + ex.Message + ")");
								numFileDeleteAccessDenied++;
								continue;
							}
							
							tempFileInfo.Refresh();
							// The copy keeps the source's read-only attribute, so it is cleared on
							// the temp file before FinalizeUpload handles it.
							if (tempFileInfo.Exists && (File.GetAttributes(tempFileInfo.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								File.SetAttributes(tempFileInfo.FullName, File.GetAttributes(tempFileInfo.FullName) & (~FileAttributes.ReadOnly));
							}
							try
							{ 
								DataFactory.Instance.FinalizeUpload(tempFileInfo, user.Name, fileIn.Name);
								result.ImportedFiles++;
							}
							catch (Exception ex)
							{
								if (numFileDeleteAccessDenied < 1)
									result.Errors.Add("Error importing file from " + fileIn.Directory.FullName + " to ImageVault (" + ex.Message + ")");
								numFileDeleteAccessDenied++;
								// On a failed upload, the temp copy is copied back to the original
								// location if the source no longer exists, so the file can be
								// retried on a later run.
								try
								{
									tempFileInfo.Refresh();
									if (tempFileInfo.Exists && !File.Exists(fileIn.FullName))
										tempFileInfo.CopyTo(fileIn.FullName);
								}
								catch (Exception)
								{
									result.Errors.Add("Error restoring " + fileIn.FullName + " from " + tempFileInfo.Directory.FullName);
								}
							}
						}
					} 
					else if (user != null)
					{
						result.Errors.Add("Files in folder " + folder.FullName + " was not imported. User " + user.Name + " does not have Upload-rights in ImageVault.");
					}
					else 
					{
						result.Errors.Add("Files in folder " + folder.FullName + " was not imported. A user with username " + username + " could not be found in EPiServer.");
					}
				}

				DirectoryInfo[] subFolders = folder.GetDirectories();
				if (subFolders.Length > 0)
				{
					// Subfolders are processed after this folder's own files, whether or not those
					// files were imported.
					ImportStatus j = ImportFolders(subFolders, baseDir, true);
					result.Errors.AddRange(j.Errors);
					result.ImportedFiles += j.ImportedFiles;
				}
				
			}			
			return result;
		}

		private static void MakeEmptyTempCatalog()
		{			
			DataFactory.Instance.CleanUpTemp(DataFactory.Instance.ImportUser);
		}
    }
}
