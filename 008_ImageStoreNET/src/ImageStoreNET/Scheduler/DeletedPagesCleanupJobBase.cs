/*
 * Scheduled cleanup step that fetches images with ArchiveSearchOptions.Both as the system user.
 * For each image it loads the recorded usages and passes them to TryRemoveUsedImagesInfo. It
 * always returns an empty string.
 */
using System.Data.Common;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Scheduler
{
    public class DeletedPagesCleanupJobBase
    {

        public static string Execute()
        {
            DataObjectList dataObjects = DataFactory.Instance.GetImages(0, ArchiveSearchOptions.Both, 0, false, false, DataFactory.Instance.SystemUser, true);
            foreach (DataObject dataObject in dataObjects)
            {
                UsedImageList usedItems = new UsedImageList();
                DataFactory.Instance.UsedImagesProvider.GetUsageOfImage(dataObject.Id, usedItems);
                DataFactory.Instance.UsedImagesProvider.TryRemoveUsedImagesInfo(usedItems);
            }

            return "";
        }
    }
}
