/*
 * Scheduled job registered with EPiServer; Execute hands the work to FileListJobBase and returns
 * its result string.
 */
using EPiServer.PlugIn;
using System;
using ImageStoreNET;
using ImageStoreNET.CMS.EPiServerInterfaces;
using ImageStoreNET.Scheduler;

namespace ImageVault.EPiServer5.Scheduler
{
    [ScheduledPlugIn(DisplayName = "ImageVault_FileListJob", Description = "", LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_FileListJob")]
    public class FileListJob
    {
        public static String Execute()
        {
            return ImageStoreNET.Scheduler.FileListJobBase.Execute();
        }
   }
}
