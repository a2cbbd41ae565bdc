using System;
using System.IO;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using Se.AlteTec;
using EPiServer.PlugIn;

namespace ImageStoreNET.Scheduler
{
    /// <summary>
    /// The scheduler calls the static, parameterless Main.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "ImageVault_FileListJob", Description = "", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_FileListJob")]
    public class FileListJob
    {
        /// <summary>
        /// Default constructor.
        /// </summary> 
        public FileListJob()
        {
        }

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
        /// Writes a list of all files in ImageVault to a text file in the export path.
        /// </summary>
        /// <returns>A messageprompt which is used by the EPi-scheduler to show the result of the job.</returns>
        public static string Execute()
        {
			// Stays empty, so a successful run reports an empty message.
			string msgOut = "";
			// Meta data with this id fills the fourth column.
			int exportMetaDataID = 1; //Alt
			MetaDataList metaDataDefinitionList = DataFactory.Instance.MetaData;
            // A missing path throws instead of returning a message.
            if (DataFactory.Instance.FileListExportPath == null || "" == DataFactory.Instance.FileListExportPath)
            {
                throw new Exception("Invalid export file path");
            }
            //Control that the export path ends with backslash, otherwise add it to the end.
            string FilePath;
			// Only a backslash counts as a trailing separator. A path ending in '/' still gets
			// DirectorySeparatorChar appended.
			if (DataFactory.Instance.FileListExportPath.EndsWith("\\"))
				FilePath = DataFactory.Instance.FileListExportPath;
			else
				FilePath = DataFactory.Instance.FileListExportPath + System.IO.Path.DirectorySeparatorChar;

			//Add filename
			FilePath +=  "iv_filelist_" + System.DateTime.Now.ToString("yyyyMMdd_HHmm") + ".txt" ;
			//Setup export-file for writing
			System.IO.StreamWriter FileWriter = System.IO.File.CreateText(FilePath);

			//Get a list of all files in ImageVault. (Alt is taken from MetaData)

			DataObjectList dataObjectList = DataFactory.Instance.GetImages(0, ArchiveSearchOptions.NotArchived, 0, false, false, DataFactory.Instance.SystemUser,true);

			//Get include-file extensions string and loop through the file list and write only those with approved file extensions
			string[] IncludeExtensions = DataFactory.Instance.FileListIncludeExtensions.Split(',');
			for (int i=0;i<dataObjectList.Count;i++)
			{
				//Controll file extension
				bool FileExtensionApproved = false;
				for(int extInd=0;extInd<IncludeExtensions.Length;extInd++)
				{
					// The comparison ignores case, but the extension and the setting must
					// otherwise be written the same way.
					if(dataObjectList[i].OriginalFileExtension.ToLower() == IncludeExtensions[extInd].ToLower())
						FileExtensionApproved = true;
				}
				if(FileExtensionApproved || (IncludeExtensions.Length == 1 && IncludeExtensions[0] == ""))
				{
					String Alt = "";
					String id = dataObjectList[i].Id.ToString();
					String album = (null == dataObjectList[i].Album)? "": dataObjectList[i].Album.AlbumTranslatedPath?? "";
					String fileName =  dataObjectList[i].OriginalFilename?? ""; 
					String DateAdded = (dataObjectList[i].DateAdded).ToShortDateString();

					if(dataObjectList[i].MetaData.GetMetaDataByMetaDataId(exportMetaDataID) != null)
						Alt = dataObjectList[i].MetaData.GetMetaDataByMetaDataId(exportMetaDataID).Value?? "";

					// Each line holds id, album path, file name, Alt and date, each in double
					// quotes and separated by ';'. The date format follows the current culture.
					FileWriter.WriteLine("\"" + id + "\";\"" + album + "\";\"" + fileName + "\";\"" + Alt + "\";\"" + DateAdded + "\"");
				}
			}

			// Close StreamWriter
			FileWriter.Close();

            return msgOut;
        }
    }
}
