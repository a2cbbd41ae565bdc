using System;
using log4net;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using EPiServer.PlugIn;

namespace ImageStoreNET.Scheduler
{
    /// <summary>
    /// Registered with the EPiServer scheduler through this attribute; the scheduler calls the
    /// static Main.
    /// </summary>
    [ScheduledPlugIn(DisplayName = "ImageVault_CleanupJob", Description = "Clean up files in ImageVault", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_CleanUpJob")]
    public class CleanupJob
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CleanupJob));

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
        /// Cleans up old orders and files.
        /// </summary>
        /// <remarks>
        ///		<para>The steps needed by this job when executing this method is:</para>
        ///     <list type="number">
        ///     <item>Remove all orders in the finished-list that is older then the number of days remove old orders.</item>
        ///		<item>Remove all old files in the Upload-album.</item>
        ///     <item>Remove all temp-files that is older than the time to keep temp-files.</item>
        ///		</list>
        ///		</remarks>
        /// <returns>A messageprompt which is used by the EPi-scheduler to show the result of the job.</returns>
        public static string Execute()
        {
            string msgOut = "";
            // Each of the three steps below has its own try block, so a failure in one is reported
            // and the next step still runs.
            int removed = 0, failed = 0;

            // Remove finished orders
            try
            {
                var shoppingOrder = new ShoppingOrderList();
                DataFactory.Instance.GetOrderList(null, (int)ShoppingOrderStatus.Finished, true, shoppingOrder);
                // Walks backwards so RemoveAt(i) does not shift the entries still to be visited.
                // Whatever remains in the list afterwards is deleted.
                for (int i = shoppingOrder.Count - 1; i >= 0; i--)
                {
                    var sObj = shoppingOrder[i];

                    // With zero or negative days, no finished order is ever deleted, because every
                    // entry is dropped from the list.
                    if (DataFactory.Instance.FinishedOrdersRemoveAfterDays <= 0)
                    {
                        shoppingOrder.RemoveAt(i);
                        continue;
                    }
                    // An order without a create date stays in the list and is therefore deleted
                    // below.
                    if (sObj.CreateDate.IsNull) continue;

                    // Example: an order created on the 1st with 30 days gives the 31st. The order
                    // is kept until DateTime.Now passes that moment.
                    DateTime compareDate = sObj.CreateDate.DateTime.AddDays(DataFactory.Instance.FinishedOrdersRemoveAfterDays);

                    // If nothing to delete, remove order from the list
                    if (DataFactory.Instance.FinishedOrdersRemoveAfterDays <= 0 || DateTime.Now <= compareDate)
                    {
                        shoppingOrder.RemoveAt(i);
                    }
                }

                foreach (ShoppingOrder sObj in shoppingOrder)
                {
                    ImageUtil.DeleteShoppingOrder(sObj.Id);
                    removed++;
                }
                if (0 < removed)
                    msgOut = msgOut + string.Format("<br>{0} old orders was deleted.", removed);

            }
            catch (Exception ex)
            {
                msgOut = "Error removing old orders: " + ex.Message + "<br>";
                _log.Error("Error removing old orders", ex);
            }

            // Remove uploaded old files
            if (DataFactory.Instance.DaysToKeepImagesInUpload > 0)
            {
                try
                {
                    // Overwrites removed. The order count was already written into the message.
                    DataFactory.Instance.RemoveOldFilesFromUploadAlbum(out removed, out failed);
                    // Nothing is reported when no file was removed and none failed.
                    if (0 < removed && 0 == failed)
                        msgOut = msgOut + string.Format("<br>{0} old files was removed from the Upload-album.", removed);
                    else if (0 < failed)
                        msgOut = msgOut + string.Format("<br>Failed to remove some old files from the Upload-album. Failed: {0}. Succeeded: {1}. See log for details.", failed, removed);
                }
                catch (Exception ex)
                {
                    msgOut = msgOut + "<br>Error removing old files from Uploaded files: " + ex.Message + "<br>";
                    _log.Error("Error removing old files from uploaded files", ex);
                }
            }

            // Remove temp files
            try
            {
                removed = DataFactory.Instance.CleanUpTempFiles();
                if (0 < removed)
                    msgOut = msgOut + string.Format("<br>{0} old temp-files was deleted.", removed);
            }
            catch (Exception ex)
            {
                msgOut = msgOut + "<br>Error removing temp files: " + ex.Message + "<br>";
                _log.Error("Error removing temp files", ex);
            }


            // An empty message means no step removed anything and none failed.
            if (0 < msgOut.Length)
                return "CleanupJob finished with messages: " + msgOut;
            else
                return "CleanupJob finished OK";
        }
    }
}
