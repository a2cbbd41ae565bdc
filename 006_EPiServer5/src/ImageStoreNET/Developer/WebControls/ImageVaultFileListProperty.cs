/*
 * EPiServer page property whose long-string value is a comma-separated list of ImageVault file
 * ids. The ids are parsed once into an int array. Each enumeration turns them into IVFileData
 * objects, skipping ids that are not positive or cannot be loaded. Editing uses
 * PropertyFileListControl.
 */
using System;
using System.Collections;
using System.Web;
using System.Collections.Generic;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using Se.AlteTec;

namespace ImageStoreNET.Developer.WebControls
{

	/// <summary>
	/// Property holding a list of ImageVault files.
	/// </summary>
	[Serializable()]    
	[EPiServer.PlugIn.PageDefinitionTypePlugIn()]
	public class PropertyImageVaultFileList : EPiServer.Core.PropertyLongString, IEnumerable
	{
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(PropertyImageVaultFileList));

        private PropertyFileListControl fileListControl;

        private int[] _fileIds = null;
        internal int[] FileIds
        {
            get
            {
                // Parsed on first access and cached in _fileIds; a null Value yields an empty
                // array. For a value of "12,7,0" the array becomes 12, 7, 0.
                if (_fileIds == null && this.Value != null)
                {

                    string[] fileIdsStr = this.Value.ToString().Split(',');
                    _fileIds = new int[fileIdsStr.Length];

                    for (int i = 0; i < fileIdsStr.Length; i++)
                    {
                        _fileIds[i] = fileIdsStr[i].ToInt();
                    }
                }
                else if (this.Value == null)
                {
                    _fileIds = new int[0];
                }

                return _fileIds;
            }
        }
        private IVFileDataCollection Files
        {
            get
            {
                // A new collection is built on every access, so each enumeration queries
                // IVDataFactory again; the id order is kept.
                IVFileDataCollection fileCollection = new IVFileDataCollection();

                if (FileIds != null)
                {
                    for (int x = 0; x < FileIds.Length; x++)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("FileIds[" + x + " ] = " + FileIds[x]);
                        }
                        // Ids of 0 or less are skipped, so in the example above only 12 and 7 are
                        // looked up.
                        if (FileIds[x] <= 0) continue;

                        try
                        {
                            // Requested with IVAccessLevel.IgnoreAccess. A lookup exception or a
                            // null result simply leaves that id out.
                            IVFileData iv = IVDataFactory.GetFile(FileIds[x], IVAccessLevel.IgnoreAccess);
                            if (iv != null)
                            {
                                if (_log.IsDebugEnabled)
                                {
                                    _log.Debug("Adding IVFileData " + iv.Id);
                                }
                                fileCollection.Add(iv);
                            }
                        }
                        catch { }
                    }
                }

                return fileCollection;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyImageVaultFileList()
		{
			fileListControl = new PropertyFileListControl();            
		}


		/// <summary>
		/// Create Property Control
		/// </summary>
		/// <returns>PropertyFileListControl</returns>
		public override EPiServer.Core.IPropertyControl CreatePropertyControl()
		{
            // Each call returns a new PropertyFileListControl; the instance created in the
            // constructor is not handed out.
            if (fileListControl != null)
            {
                return new PropertyFileListControl();
            }
            return new PropertyFileListControl();
		}
		/// <summary>
		/// Returns an enumerator of the image files.
		/// </summary>
		/// <returns>IEnumerator</returns>
		public IEnumerator GetEnumerator()
		{
			// Enumerates the freshly built Files collection.
			return Files.GetEnumerator();
		}
	}
}
