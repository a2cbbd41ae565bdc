using System;
using System.IO;
using System.Linq;

namespace ImageStoreNET.Classes.Handlers
{
    using ImageStoreNET.Classes.Data;
    using System.IO;
    using System.Web;

    /// <summary>
    /// This handler handles how much of the users disk-space is used to store image data.
    /// </summary>
    public class SizeRestrictionHandler
    {
        #region === < Private objects > ===
        /// <summary>
        /// Object for locking: 
        ///  FileSystemWatcher only allows creation of new on threads. To ensure thread-safe usage of new FSW's
        ///  we introduce the below object, which iss 'read'-purposed and CENTRALIZED. By using it as locking object it will sync
        ///  all requests for FSW's to ensure that only ONE object is created. Problem there: Page.Application may not be threadsafe IN FACT and 
        ///  in the actual handler class itself we use Aplication.Lock, making our little lock-shine wasted, it seems. Hence creating new locks and hoping they will
        ///  be enough to lock request for FSW init.
        /// </summary>
        private readonly object _fswLock = new object();
        private readonly object _bytesLock = new object();
        private FileSystemWatcher _fsw;
        private long? _bytesInUse;
        #endregion === </ Private objects > ===

        #region === < properties > ===

        public long ImageDataUsedBytes
        {
            get
            {
                lock (_bytesLock)
                {
                    // A negative total is the stale marker set by FswDeleted, and null means never
                    // measured. The folder walk runs inside the lock, so concurrent readers wait
                    // for one scan rather than each walking the tree.
                    if (!_bytesInUse.HasValue || _bytesInUse.Value < 0)
                    {
                        _bytesInUse = GetDirectorySize(DataFactory.Instance.ImageFolder);
                    }
                    return _bytesInUse.Value;
                }
            }
            set
            {
                lock (_bytesLock)
                {
                    _bytesInUse = value;
                }
            }
        }
        #endregion === </ properties > ===

        /// <summary>
        /// Initiation of Handler. Requires running HttpApplication to add to its cache for the application pool of current user.
        /// </summary>
        /// <param name="objApp">The current HttpApplication</param>
        public void Init(HttpApplication objApp)
        {
            lock(_fswLock)
            { 
                // Only the first Init in the application creates and wires the watcher. Later
                // calls leave _fsw null on their instance, so their Dispose does nothing.
                if (objApp.Application["fsw"] == null)
                {
                    objApp.Application.Add("fsw",
                                           new FileSystemWatcher(DataFactory.Instance.ImageFolder.FullName));
                    _fsw = (FileSystemWatcher) objApp.Application["fsw"];

                    _fsw.IncludeSubdirectories = true;
                    // With only FileName watched, the Created and Deleted events fire for files
                    // being added or removed, not for size or content changes.
                    _fsw.NotifyFilter = NotifyFilters.FileName;

                    _fsw.Created += FswCreated;
                    _fsw.Deleted += FswDeleted;
                    _fsw.EnableRaisingEvents = true;
                }
           }
        }

        /// <summary>
        /// De-attach all event handlers when disposing is needed.
        /// </summary>
        public void Dispose()
        {
            if (_fsw == null)
            {
                return;
            }
            _fsw.Created -= FswCreated;
            _fsw.Deleted -= FswDeleted;
        }

        /// <summary>
        /// Supporting method to collect directory file sizes
        /// </summary>
        /// <param name="dir">The directory to check this time around.</param>
        /// <returns>The total number of bytes in directory and subdirectories</returns>
        private static long GetDirectorySize(DirectoryInfo dir)
        {
            DirectoryInfo[] subDir = dir.GetDirectories();
            FileInfo[] fi = dir.GetFiles();
            // Recurses into every subdirectory. Example: two files of 100 and 50 bytes plus a
            // subfolder holding 30 bytes gives 180.
            long subDirSum = subDir.Sum(di => GetDirectorySize(di));
           return fi.Sum(fInfo => fInfo.Length) + subDirSum;
        }

        #region === < Event Handlers > ===
        /// <summary>
        /// Delete event. Will reset the current value of bytes so that it needs re-check only.
        /// </summary>
        /// <param name="sender">The sending FileSystemWatcher</param>
        /// <param name="e">Ony added for signatured reasons</param>
        private void FswDeleted(object sender, FileSystemEventArgs e)
        {
           // A delete event carries no size, so the total is marked stale and the next read of
           // ImageDataUsedBytes rescans the folder.
           ImageDataUsedBytes = -1;
        }

        /// <summary>
        /// Event raised for newly added file. Will add to the total bytes in corresponding directory.
        /// </summary>
        /// <param name="sender">Sending FileSystemWatcher</param>
        /// <param name="e">The FileSystemEventArgs passed. Will read e.FullName as filename to add.</param>
        private void FswCreated(object sender, FileSystemEventArgs e)
        {
            lock (_bytesLock)
            {
                // While the total is stale, the next rescan will count this file anyway, so adding
                // it here would count it twice.
                if (!_bytesInUse.HasValue || _bytesInUse.Value < 0)
                {
                    return;
                }
                try
                {
                    // The file can already be gone or still locked. IOException, including
                    // FileNotFoundException, is swallowed and leaves the total unchanged.
                    _bytesInUse += new FileInfo(e.FullPath).Length;
                }
                catch (IOException)
                {
                }
            }
        }
        #endregion === </ Event Handlers > ===
    }
}
