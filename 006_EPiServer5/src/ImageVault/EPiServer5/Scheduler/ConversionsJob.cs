/*
 * Registers the image conversion job with EPiServer's scheduler; Execute delegates to
 * ConversionJobBase and returns its message.
 */
using EPiServer.PlugIn;
using ImageStoreNET.Scheduler;

namespace ImageVault.EPiServer5.Scheduler
{
    [ScheduledPlugIn(DisplayName = "ImageVault_ConversionJob", Description =
        "Converts images to selected formats",
        LanguagePath = "/ImageStoreEPi/Scheduler/ImageVault_ConversionJob")]
    class ConversionJob
    {
        public static string Execute()
        {
            return ConversionJobBase.Execute();
        }
    }
}
