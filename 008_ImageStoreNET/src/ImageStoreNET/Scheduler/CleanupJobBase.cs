/*
 * Runs three cleanup steps in order: deleting old orders, removing old files from the upload album
 * when that is enabled, and deleting temp files. It returns one status string. Each step has its
 * own try/catch, so a failure is logged and reported while the later steps still run. Step
 * messages are joined with <br> markup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using log4net;

namespace ImageStoreNET.Scheduler
{
    public class CleanupJobBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CleanupJobBase));

        public CleanupJobBase()
        {
        }

        /// <summary>
        /// Usually invoked from ASMX or similar
        /// </summary>
        public static string Main()
        {
            return Execute();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")] // We really want to catch & log any error.
        public static string Execute()
        {
            var strMessage = string.Empty;
            var count = 0;
            var failedSum = 0;

            try
            {
                var allUnfinishedOrders = new ShoppingOrderList();
                DataFactory.Instance.GetOrderList(null, (int)ShoppingOrderStatus.Finished, true, allUnfinishedOrders);
                // Iterating backwards lets RemoveAt drop entries without shifting the indexes
                // still to visit. The list ends up holding only the orders to delete.
                for (var i = allUnfinishedOrders.Count - 1; i >= 0; i--)
                {
                    var o = allUnfinishedOrders[i];
                    // With a zero or negative retention setting, every order is dropped from the
                    // list and none are deleted.
                    if (DataFactory.Instance.FinishedOrdersRemoveAfterDays <= 0)
                    {
                        allUnfinishedOrders.RemoveAt(i);
                    }
                    else if (!o.CreateDate.IsNull)
                    {
                        // With a positive setting, an order stays for deletion once the current
                        // time is past its creation date plus that many days. For example, an
                        // order created on day 1 with a 30-day setting is deleted after day 31
                        // begins. Orders whose CreateDate IsNull always stay in the list and are
                        // deleted.
                        var removeDate = o.CreateDate.DateTime.AddDays(DataFactory.Instance.FinishedOrdersRemoveAfterDays);
                        if (DataFactory.Instance.FinishedOrdersRemoveAfterDays <= 0
                            || DateTime.Now <= removeDate)
                        {
                            allUnfinishedOrders.RemoveAt(i);
                        }
                    }
                }

                foreach (ShoppingOrder shoppingOrder in allUnfinishedOrders)
                {
                    ImageUtil.DeleteShoppingOrder(shoppingOrder.Id);
                    count += 1;
                }

                if (count > 0)
                {
                    strMessage += "<br>" + count + " old orders was deleted.";
                }
            }
            catch (Exception e)
            {
                // As this is the first step, the error text replaces the message instead of being
                // appended to it.
                strMessage = "Error removing old orders: " + e.Message + "<br>";
                _log.Error("Error removing old orders", e);
            }

            if (DataFactory.Instance.DaysToKeepImagesInUpload > 0)
            {
                try
                {
                    // The success line appears only when nothing failed, the failure line reports
                    // both numbers, and zero for both adds nothing.
                    DataFactory.Instance.RemoveOldFilesFromUploadAlbum(out count, out failedSum);

                    if (count > 0 && failedSum == 0)
                    {
                        strMessage += "<br>" + count + " old files was removed from the Upload-album.";
                    }
                    else if(failedSum > 0)
                    {
                        strMessage += "<br>Failed to remove some old files from the Upload-album. Failed: " + failedSum + ". Succeeded: " + count + ". See log for details.";
                    }
                }
                catch (Exception e)
                {
                    strMessage += "<br>Error removing old files from Uploaded files: " + e.Message + "<br>";
                    _log.Error("Error removing old files from uploaded files", e);
                }
            }

            try
            {
                // count is reused here for the number of temp files deleted.
                count = DataFactory.Instance.CleanUpTempFiles();

                if (count > 0)
                {
                    strMessage += "<br>" + count + " old temp-files was deleted.";
                }
            }
            catch (Exception e)
            {
                strMessage += "<br>Error removing temp files: " + e.Message + "<br>";
                _log.Error("Error removing temp files", e);
            }

            // Any gathered text, including success counts, gives the "finished with messages"
            // form.
            if (strMessage.Length > 0)
                return "CleanupJob finished with messages: " + strMessage;
            return "CleanupJob finished OK";
        }
    }
}
