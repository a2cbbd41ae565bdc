/*
 * Scheduled job that walks every image, archived or not, loads the usages of each one and asks the
 * data layer to check those usages for removed page versions. It always returns an empty message.
 */
using ImageStoreNET.Classes.Data;
using EPiServer.PlugIn;

namespace ImageStoreNET.Scheduler
{
    [ScheduledPlugIn(DisplayName = "ImageVault deleted pages cleanup", Description = "The delete page event did not fire correctly in older versions of imagevault. So old images where not deleted. This scheduled job corrects that. This job only needs to run once.")]
    public class DeletedPagesCleanupJob{

        public static string Main()
        {
            return Execute();
        }
    
        public static string Execute()
        {            
            // One list instance is passed to GetUsedImages and the check for each image in turn.
            UsedImageList usedImages = new UsedImageList();
            DataObjectList allImages = DataFactory.Instance.GetImages(0, ArchiveSearchOptions.Both, 0, false, false, DataFactory.Instance.SystemUser, true);
            foreach (DataObject o in allImages)
            {
                DataFactory.Instance.GetUsedImages(o.Id, usedImages);
                DataFactory.Instance.CheckUsedImagesForRemovedVersions(usedImages);
            }

            return "";
        }
    }
}
