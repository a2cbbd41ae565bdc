/*
 * A file-list export that writes one semicolon-separated line per non-archived data object to a
 * new text file in the configured export folder. Objects can be filtered by their original file
 * extension.
 */
using System;
using System.Web;
using System.IO;

namespace ImageStoreNET.Scheduler
{
	public class FileListJobBase
	{
		public FileListJobBase() 
		{
		}

		public static string Main()
		{
			return Execute();
		}

		/// <summary>
		/// Always returns an empty string; a missing export path throws instead.
		/// </summary>
		public static string Execute()
		{
			string sReturn = "";

			//Export-fieldname
			int iExportMetadataId = 1;

			ImageStoreNET.Classes.Data.MetaDataList mdConfig = ImageStoreNET.Classes.Data.DataFactory.Instance.MetaData;
			if (ImageStoreNET.Classes.Data.DataFactory.Instance.FileListExportPath == null || ImageStoreNET.Classes.Data.DataFactory.Instance.FileListExportPath == "")
			{
				throw new Exception("Invalid export file path");
			}
			
			//Setup path for the export-file
			string FilePath;
			// A separator is appended only when the path doesn't already end in a backslash.
			if (ImageStoreNET.Classes.Data.DataFactory.Instance.FileListExportPath.EndsWith("\\"))
			{
				FilePath = ImageStoreNET.Classes.Data.DataFactory.Instance.FileListExportPath;
			}
			else
			{
				FilePath = ImageStoreNET.Classes.Data.DataFactory.Instance.FileListExportPath + System.IO.Path.DirectorySeparatorChar;
			}
			// The name carries the time down to the minute, so two runs within the same minute
			// write the same path, and File.CreateText overwrites the earlier file.
			FilePath += "iv_filelist_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".txt";

			StreamWriter swListFile = File.CreateText(FilePath);
			//Fetch all non-archived-files and write them to file
			ImageStoreNET.Classes.Data.DataObjectList allImages = ImageStoreNET.Classes.Data.DataFactory.Instance.GetImages(0, ImageStoreNET.Classes.Data.ArchiveSearchOptions.NotArchived, 0, false, false, ImageStoreNET.Classes.Data.DataFactory.Instance.SystemUser, true);
			
			// Entries are compared case-insensitively but without trimming, so in "jpg, png" the
			// second entry is " png".
			string[] allowedFileExtensions = ImageStoreNET.Classes.Data.DataFactory.Instance.FileListIncludeExtensions.Split(',');

			for (int i = 0; i < allImages.Count; i++)
			{
				bool typeOk = false;
				for (int j = 0; j < allowedFileExtensions.Length; j++)
				{
					if (allImages[i].OriginalFileExtension.ToLower() == allowedFileExtensions[j].ToLower())
					{
						typeOk = true;
					}
				}
					// An empty setting splits into one empty entry, which lets every file through.
					if (typeOk || ((allowedFileExtensions.Length == 1) && (allowedFileExtensions[0] == "")))
				{
					string MetaData="";
					string FileId=allImages[i].Id.ToString();
					string FileDir = "";
					if (allImages[i].Album != null) { FileDir = allImages[i].Album.AlbumTranslatedPath ?? ""; }
					string OrginalFileName = allImages[i].OriginalFilename ?? ""; ;
					string DateAdded=allImages[i].DateAdded.ToShortDateString();

					// Metadata id 1 is the field exported in the fourth column; objects without it
					// get an empty value.
					if (allImages[i].MetaData.GetMetaDataByMetaDataId(iExportMetadataId) != null)
					{
						MetaData = allImages[i].MetaData.GetMetaDataByMetaDataId(iExportMetadataId).Value ?? ""; ;
					}
					// Each field is wrapped in double quotes and the fields are joined by
					// semicolons: id, album path, original file name, metadata value, short date.
					swListFile.WriteLine("\"" + FileId + "\";\"" + FileDir + "\";\"" + OrginalFileName + "\";\"" + MetaData + "\";\"" + DateAdded + "\"");
				}
			}
			swListFile.Close();
			return sReturn;
		}
	}
}
