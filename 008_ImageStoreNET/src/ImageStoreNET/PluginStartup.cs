/*
 * HTTP module that connects ImageVault to EPiServer page events. On create and save it keeps each
 * page's record of the images it uses in step with its properties. On delete it clears that
 * record. Before a save it writes the CSS or attribute sizes of img tags into their ImageVault
 * URLs. On export it copies referenced image files into a mirroring folder and points the links
 * there. Init also registers scheduled jobs once per app domain. ParseUrlAndGetImage resolves an
 * image URL to a file through GetRequestedConversionFormat, GetFile, GetFolderPath and
 * ValidatePath, using DataFactory.Instance settings throughout.
 */
using System;
using System.IO;
using System.Web;
using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using Se.AlteTec.Web.MILHtml;
using EPiServer.Enterprise;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;
using EPiServer.Security;
using Se.AlteTec.Web.HTMLElements;
using ImageStoreNET.Scheduler;
using ImageStoreNET.Developer.WebControls;
using Se.AlteTec.Text;
using Se.AlteTec;
using EPiServer.SpecializedProperties;
using EPiServer.DataAbstraction.RuntimeModel;
using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageStoreNET
{
	/// <summary>
	/// ASP.NET can create several module instances. Each one subscribes its own handlers in Init
	/// and removes them in Dispose.
	/// </summary>
	public class PluginStartup : IHttpModule
	{
		/// <summary>
		/// Static, so all module instances share it. It is set only after RegisterScheduleJobs
		/// succeeds. Because exceptions are swallowed, a failed registration is tried again on the
		/// next Init.
		/// </summary>
		private static bool scheduleJobsRegistered = false;

        /// <summary>
        /// The delegates are kept in fields so Dispose can unsubscribe the same instances that Init
        /// subscribed.
        /// </summary>
        private PageEventHandler ImageVault_OnDeletedPageHandler = null;
        private PageEventHandler ImageVault_OnSavedPageHandler = null;
        private PageEventHandler ImageVault_OnSavePageHandler = null;

        public PluginStartup()  		
		{
		}

		public void Init(HttpApplication objApp) 
		{
            // create a event handler for the DeletedPage function
            ImageVault_OnDeletedPageHandler = new PageEventHandler(ImageVault_OnDeletedPage);
            ImageVault_OnSavedPageHandler = new PageEventHandler(ImageVault_OnSavedPage);
            ImageVault_OnSavePageHandler = new PageEventHandler(ImageVault_OnSavingPage);

            // add the handlers for the events
            EPiServer.Global.EPDataFactory.CreatedPage += ImageVault_OnSavedPageHandler;
            // Created and saved pages go through the same handler, so a new page also gets its
            // image references recorded.
            EPiServer.Global.EPDataFactory.SavedPage += ImageVault_OnSavedPageHandler;
            EPiServer.Global.EPDataFactory.DeletedPage += ImageVault_OnDeletedPageHandler;
            EPiServer.Global.EPDataFactory.SavingPage += ImageVault_OnSavePageHandler;

            DataExporter.Exporting += new EventHandler(ImageVault_OnExportingPage);

            // on EPiServer 5 the bridge's mirroring handlers carry the files of the ImageVault properties along
            if (DataFactory.Instance.IConfig is ImageVault.EPiServer5.ConfigImpl)
            {
                ImageVault.EPiServer5.Mirroring.MirroringHandler.Register();
            }

            // This runs once per app domain, not once per module instance.
            if (!scheduleJobsRegistered)
            {
                try
                {
                    if (RegisterScheduleJobs())
                    {
                        scheduleJobsRegistered = true;
                    }
                }
                catch { }
            }
		}

		public void Dispose() 
		{
            // remove the handlers for the events
            EPiServer.Global.EPDataFactory.CreatedPage -= ImageVault_OnSavedPageHandler;
            EPiServer.Global.EPDataFactory.SavedPage -= ImageVault_OnSavedPageHandler;
            EPiServer.Global.EPDataFactory.DeletedPage -= ImageVault_OnDeletedPageHandler;
            EPiServer.Global.EPDataFactory.SavingPage -= ImageVault_OnSavePageHandler;
            // A new EventHandler for the same method and target counts as equal to the subscribed
            // one, so this removal works.
            DataExporter.Exporting -= new EventHandler(ImageVault_OnExportingPage);
        }

        /// <summary>
        /// Tells the remote sites of the configuration (RemoteSites) that an item of their caches has changed
        /// </summary>
        public static void NotifyListeners(CachUpdateTypes type, int id, string data)
        {
            // One CacheClient is made per configured remote site. BeginRemove is passed no
            // callback or state, so this method returns without waiting for any site.
            foreach (RemoteSitesConfigurationElement element in DataFactory.Instance.RemoteSites)
            {
                ImageStoreNET.WS.CacheClient cacheClient = new ImageStoreNET.WS.CacheClient(element.Url, element.Name, element.UserName, element.Password);
                cacheClient.BeginRemove(DataFactory.Instance.DatabaseGuid, (int)type, id, data, null, null);
            }
        }

        /// <summary>
        /// Compares the images a page version now references with the stored list and writes only
        /// the difference.
        /// </summary>
        private void UpdateUsedImages(EPiServer.Core.PageData page)
        {
            int pageId = page.PageLink.ID;
            int workPageId = page.PageLink.WorkID;

            UsedImageList images = new UsedImageList();

            // Holds the stored references for this page and work version, loaded before the
            // properties are scanned.
            UsedImageList usedImages = new UsedImageList();
            DataFactory.Instance.GetUsedImages(pageId, workPageId, usedImages);

            // The order of the type checks matters. PropertyImageVaultFileList is cast to
            // PropertyLongString and PropertyImageUrl to PropertyString, so each must be tested
            // before its base type's branch or it would be handled as plain text.
            for (int i = 0; i < page.Property.Count; i++)
            {
                PropertyData data = page.Property[i];

                int pageDefintionId = data.PageDefinitionID;

                if (data.IsPropertyData)
                {
                    if (data is ImageType)
                    {
                        ImageType imageData = (ImageType)data;
                        object val = imageData.Value;
                        string dataString = "";

                        if (val != null)
                        {
                            dataString = val.ToString();
                        }

                        // The value is scanned for ImageVault URLs, and each one found becomes a
                        // UsedImage.
                        AddUsedImages(images, dataString, pageId, workPageId, pageDefintionId);
                    }
                    else if (data is PropertyImageVaultFileList)
                    {
                        PropertyLongString textData = (PropertyLongString)data;
                        object val = textData.Value;
                        string dataString = "";
                        if (val != null)
                        {
                            dataString = val.ToString();
                        }

                        StringTokenizerFactory factory = new StringTokenizerFactory();

                        // The value is a comma-separated list of ids. For "12,abc,0" only 12 is
                        // recorded, because "abc" fails to parse and stays 0, and 0 is skipped.
                        string[] idsStr = ((TokenizerGroupToken)factory.Tokenize(dataString, new string[] { "," })).Split();

                        foreach (string imageIdStr in idsStr)
                        {
                            int imageId = 0;
                            try
                            {
                                imageId = int.Parse(imageIdStr);
                            }
                            catch (Exception)
                            { }

                            if (imageId != 0)
                            {
                                // Id references carry -1 and an empty URL. The page identity
                                // combines page, work version and property definition.
                                images.Add(new UsedImage(-1, UsedImage.GetPageIdentity(pageId, workPageId, pageDefintionId), imageId, ""));
                            }
                        }
                    }
                    else if (data is PropertyLongString)
                    {
                        PropertyLongString textData = (PropertyLongString)data;
                        object val = textData.Value;
                        string dataString = "";
                        if (val != null)
                        {
                            dataString = val.ToString();
                        }

                        AddUsedImages(images, dataString, pageId, workPageId, pageDefintionId);
                    }
                    else if (data is PropertyImageUrl)
                    {
                        PropertyString urlData = (PropertyString)data;
                        string dataString = "";
                        if (urlData != null)
                        {
                            object val = urlData.Value;
                            if (val != null)
                            {
                                dataString = val.ToString();
                            }
                        }

                        AddUsedImages(images, dataString, pageId, workPageId, pageDefintionId);
                    }
                    else if (data is PropertyImageVaultFile)
                    {
                        PropertyNumber textData = (PropertyNumber)data;
                        string val = "";

                        if (textData != null)
                        {
                            object loopVal = textData.Value;
                            if (loopVal != null)
                            {
                                val = loopVal.ToString();
                            }
                        }

                        int imageId = 0;
                        try
                        {
                            // A missing or non-numeric value leaves imageId at 0, and then nothing
                            // is recorded.
                            imageId = int.Parse(val);
                        }
                        catch (Exception)
                        { }

                        if (imageId != 0)
                        {
                            images.Add(new UsedImage(-1, UsedImage.GetPageIdentity(pageId, workPageId, pageDefintionId), imageId, ""));
                        }
                    }
                    else if (data is PropertyString)
                    {
                        PropertyString textData = (PropertyString)data;
                        object val = textData.Value;
                        string dataString = "";

                        if (val != null)
                        {
                            dataString = val.ToString();
                        }

                        AddUsedImages(images, dataString, pageId, workPageId, pageDefintionId);
                    }
                }
            }

            //remove matches
            for (int i = 0; i < usedImages.Count; i++)
            {
                // A reference found both stored and current is dropped from both lists. The i--
                // keeps the element that shifts into slot i from being skipped.
                UsedImage usedImg = usedImages[i];
                UsedImage imgToRemove = images.GetMatchingImage(-1, usedImg.PageIdentity, usedImg.OriginalId, usedImg.Url);

                if (imgToRemove != null)
                {
                    images.Remove(imgToRemove);
                    usedImages.RemoveAt(i);
                    i--;
                }

            }

            // What is left in images is new and gets stored. What is left in usedImages is no
            // longer referenced and gets cleared. For example, with stored {5,7} and current
            // {7,9}, 9 is added and 5 is cleared.
            DataFactory.Instance.UpdateUsedImages(images);
            DataFactory.Instance.ClearUsedImages(pageId, workPageId, usedImages);
        }

        private void DeleteUsedImages(int pageId, int workPageId)
        {
            // Passes null as the list of references to clear.
            DataFactory.Instance.ClearUsedImages(pageId, workPageId, null);
        }

        public void AddUsedImages(UsedImageList images, string parseData, int pageId, int workPageId, int pageDefinitionId)
        {
            // Each ImageVault URL found in the text adds one UsedImage carrying its id and full
            // URL string, so the same image used twice adds two entries.
            UrlBuilder[] builders = UrlBuilder.ParseDataForImageReferences(parseData);

            foreach (UrlBuilder builder in builders)
            {
                images.Add(new UsedImage(-1, UsedImage.GetPageIdentity(pageId, workPageId, pageDefinitionId), builder.Id, builder.ToString()));
            }
        }

        #region Schedule job registrations

        /// <summary>
        /// Each job's first run is staggered 5, 10, 15, 20 and 25 minutes after start. The
        /// intervals are one minute for conversion, 5 seconds for import, one hour for cleanup and
        /// archiver notification, and 2 seconds for shopping. It returns true unless an exception
        /// escapes.
        /// </summary>
        private bool RegisterScheduleJobs()
        {
            FixScheduleJob(
                    "ImageStoreNET.Scheduler.ConversionJob",
                    "ImageVault_ConversionJob",
                    ScheduledIntervalType.Minutes, 1,
                    "ImageVault conversion job",
                    5);

            FixScheduleJob(
                    "ImageStoreNET.Scheduler.ImportJob",
                    "ImageVault_ImportJob",
                    ScheduledIntervalType.Seconds, 5,
                    "ImageVault import job",
                    10);

            FixScheduleJob(
                    "ImageStoreNET.Scheduler.CleanupJob",
                    "ImageVault_CleanupJob",
                    ScheduledIntervalType.Hours, 1,
                    "ImageVault Cleanup Job",
                    15);

            FixScheduleJob(
                    "ImageStoreNET.Scheduler.ArchiverNotificationJob",
                    "ImageVault_ArchiverNotificationJob",
                    ScheduledIntervalType.Hours, 1,
                    "ImageVault archiver notification job",
                    20);

            FixScheduleJob(
                    "ImageStoreNET.Scheduler.ShoppingJob",
                    "ImageVault_ShoppingJob",
                    ScheduledIntervalType.Seconds, 2,
                    "ImageVault shopping job",
                    25);

            return true;
        }

        /// <summary>
        /// Makes sure at most one job of the given type is repaired or created. Jobs are matched by
        /// type name. When there are duplicates, those with a null name or the old fixed name are
        /// deleted from the scheduler.
        /// </summary>
        private void FixScheduleJob(string typename, string oldName, ScheduledIntervalType intervalType, int intervalLength, string translateFallbackName, int nextExecInMinutes)
        {
            ScheduledJobCollection jobs = ScheduledJob.List();

            ScheduledJobCollection jobsToRemove = new ScheduledJobCollection();

            foreach (ScheduledJob job in jobs)
            {
                if (job.TypeName.Equals(typename))
                {
                    jobsToRemove.Add(job);
                }
            }

            //remove all jobs that have old names. this first pass will clean out all old registrations.
            if (jobsToRemove.Count > 1)
            {
                for (int i = 0; i < jobsToRemove.Count; i++)
                {
                    ScheduledJob job = (ScheduledJob)jobsToRemove[i];

                    if (job.Name == null || job.Name.Equals(oldName))
                    {
                        new SchedulerDB().Remove(job.ID);
                        jobsToRemove.RemoveAt(i);
                        i--;
                    }
                }

                // This trims only the local list, keeping the last match. Extra matches that were
                // not deleted stay registered. For example, with jobs A (old name), C and D
                // (translated names), A is deleted, C is left alone and D is repaired.
                while (jobsToRemove.Count > 1)
                {
                    jobsToRemove.RemoveAt(0);
                }
            }

            int currentCount = jobsToRemove.Count;
            // A single match is repaired even if it carries the old name.
            if (currentCount == 1)
            {
                //lets do a full check of all data fields

                ScheduledJob job = jobsToRemove[0];

                bool changed = false;
                // Only fields at their empty default are filled, so an interval or schedule set by
                // an administrator is kept.
                if (job.IntervalLength == 0)
                {
                    job.IntervalLength = intervalLength;
                    changed = true;
                }
                if (job.IntervalType == ScheduledIntervalType.Undefined)
                {
                    job.IntervalType = intervalType;
                    changed = true;
                }
                if (!job.MethodName.Equals("Execute"))
                {
                    job.MethodName = "Execute";
                    changed = true;
                }
                // DateTime.MinValue means no next run was ever set.
                if (job.NextExecution == DateTime.MinValue)
                {
                    job.NextExecution = DateTime.Now.AddMinutes(nextExecInMinutes);
                    changed = true;
                }
                if (changed)
                {
                    job.Save();
                }
                return;
            }

            // No job of this type exists. The scheduler will call the static Execute method of the
            // type in the ImageStoreNET assembly.
            ScheduledJob scJob = new ScheduledJob();
            scJob.MethodName = "Execute";
            scJob.AssemblyName = "ImageStoreNET";
            scJob.TypeName = typename;
            scJob.IsEnabled = true;

            scJob.IntervalLength = intervalLength;
            scJob.IntervalType = intervalType;
            scJob.IsStaticMethod = true;

            // The display name comes from the language file, with an English fallback. It
            // therefore differs from oldName, which is how later passes tell old registrations
            // apart.
            scJob.Name = Global.EPLang.TranslateFallback("/ImageStoreEPi/Scheduler/" + typename + "/displayname", translateFallbackName, "EN"); ;
            scJob.NextExecution = DateTime.Now.AddMinutes(nextExecInMinutes);

            scJob.Save();
        }

        #endregion

        public void ImageVault_OnDeletedPage(object sender, PageEventArgs e)
        {
            int PageId = e.PageLink.ID;

            // The work id is -1 and the clear list is null, so no single version is picked out.
            DeleteUsedImages(PageId, -1);
        }

        public void ImageVault_OnSavedPage(object sender, PageEventArgs e)
        {
            // When the event carries no page, the page is loaded from its link. If the load also
            // gives null, nothing is updated.
            PageData savedPage = e.Page;
            if (savedPage == null)
            {
                savedPage = Global.EPDataFactory.GetPage(e.PageLink, AccessControlList.NoAccess);
            }

            if (savedPage != null)
            {
                UpdateUsedImages(savedPage);
            }
        }

        /// <summary>
        /// Runs before a save and rewrites the src of img tags in long-string properties so the
        /// ImageVault URL carries the displayed size. Any exception is swallowed, so this handler
        /// never stops the save.
        /// </summary>
        public void ImageVault_OnSavingPage(object sender, PageEventArgs e)
        {
            try
            {
                PageData savedPage = e.Page;
                if (savedPage == null)
                {
                    savedPage = Global.EPDataFactory.GetPage(e.PageLink);
                }
                if (savedPage == null)
                {
                    return;
                }

                int maxImageHeight = DataFactory.Instance.MaxImageHeight;
                int maxImageWidth = DataFactory.Instance.MaxImageWidth;
                // Setting both limits to 0 turns off the clamping below.
                if (DataFactory.Instance.AllowOverrideMaxImageSize)
                {
                    maxImageHeight = 0;
                    maxImageWidth = 0;
                }

                for (int i = 0; i < savedPage.Property.Count; i++)
                {
                    PropertyData data = savedPage.Property[i];

                    // Only free-text long strings are scanned. ImageType and PropertyImageList
                    // values are skipped even when they derive from PropertyLongString.
                    if (data.IsPropertyData &&
                        !(data is ImageType) &&
                        !(data is PropertyImageList) &&
                        data is PropertyLongString)
                    {
                        PropertyLongString longStringProp = (PropertyLongString)data;
                        object val = longStringProp.Value;
                        string dataString = "";
                        if (val != null)
                        {
                            dataString = val.ToString();
                        }

                        HtmlParser htmlParser = new HtmlDomainTreeParser();
                        HtmlDocument htmlDoc = htmlParser.Parse(dataString);

                        HtmlNodeCollection imgNodes = htmlDoc.Nodes.FindByName("img", true);

                        if (imgNodes != null && imgNodes.Count > 0)
                        {
                            int numModified = 0;
                            for (int j = 0; j < imgNodes.Count; j++)
                            {
                                bool imageModified = false;
                                HtmlNode node = imgNodes[j];
                                HtmlElement element = node as HtmlElement;
                                if (element != null)
                                {
                                    HtmlAttribute htmlAttrSrc = element.Attributes["src"];
                                    if (htmlAttrSrc != null)
                                    {
                                        // A null result means the src is not an ImageVault URL,
                                        // and that tag is left alone.
                                        UrlBuilder ub = UrlBuilder.ParseUrl(htmlAttrSrc.Value);
                                        if (ub != null)
                                        {
                                            HtmlAttribute htmlAttrStyle = element.Attributes["style"];

                                            int manualWidth = -1;
                                            int manualHeight = -1;

                                            string styleWidth = null;
                                            string styleHeight = null;

                                            if (htmlAttrStyle != null)
                                            {
                                                string style = htmlAttrStyle.Value;
                                                if (style != null)
                                                {
                                                    // The style is lowercased before parsing, so "WIDTH"
                                                    // and "width" are treated the same.
                                                    style = style.ToLower();
                                                    if ((style.IndexOf("width") > -1 || style.IndexOf("height") > -1))
                                                    {
                                                        BeldaviaHTMLStyleList styleList = BeldaviaHTMLStyleList.Parse(style);
                                                        styleWidth = styleList.GetValueByName("width");
                                                        styleHeight = styleList.GetValueByName("height");
                                                    }
                                                }
                                            }

                                            // If the style mentions width or height, the width and
                                            // height attributes are ignored, even when the style
                                            // sets only one of the two.
                                            if (styleWidth != null || styleHeight != null)
                                            {
                                                // Only pixel values count. "50%" is ignored. "800px"
                                                // gives 800, which is cut to 600 when MaxImageWidth
                                                // is 600.
                                                if (styleWidth != null && styleWidth.ToLower().IndexOf("px") > -1)
                                                {
                                                    styleWidth = styleWidth.ToLower().Replace("px", "");
                                                    manualWidth = StringUtil.ToInt32(styleWidth, -1);
                                                    if (manualWidth > -1)
                                                    {
                                                        imageModified = true;

                                                        if (maxImageWidth > 0 && manualWidth > maxImageWidth)
                                                        {
                                                            manualWidth = maxImageWidth;
                                                        }
                                                        ub.Width = manualWidth;
                                                    }
                                                }
                                                if (styleHeight != null && styleHeight.ToLower().IndexOf("px") > -1)
                                                {
                                                    styleHeight = styleHeight.ToLower().Replace("px", "");
                                                    manualHeight = StringUtil.ToInt32(styleHeight, -1);
                                                    if (manualHeight > -1)
                                                    {
                                                        imageModified = true;

                                                        if (maxImageHeight > 0 && manualHeight > maxImageHeight)
                                                        {
                                                            manualHeight = maxImageHeight;
                                                        }
                                                        ub.Height = manualHeight;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                HtmlAttribute htmlAttrWidth = element.Attributes["width"];
                                                if (htmlAttrWidth != null)
                                                {
                                                    // Attribute sizes are applied only when positive and
                                                    // are not clamped to the maximum sizes.
                                                    manualWidth = StringUtil.ToInt(htmlAttrWidth.Value);
                                                }

                                                HtmlAttribute htmlAttrHeight = element.Attributes["height"];
                                                if (htmlAttrHeight != null)
                                                {
                                                    manualHeight = StringUtil.ToInt(htmlAttrHeight.Value);
                                                }

                                                if (manualWidth > 0)
                                                {
                                                    ub.Width = manualWidth;
                                                    imageModified = true;
                                                }
                                                if (manualHeight > 0)
                                                {
                                                    ub.Height = manualHeight;
                                                    imageModified = true;
                                                }
                                            }
                                            if (imageModified)
                                            {
                                                numModified++;
                                                // Both dimensions are written as given, so aspect
                                                // ratio is no longer kept, and the rebuilt URL
                                                // replaces src.
                                                ub.PreserveAspectRatio = false;
                                                htmlAttrSrc.Value = ub.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            if (numModified > 0)
                            {
                                // The HTML is rebuilt only if at least one tag changed, so
                                // unchanged properties keep their original markup.
                                longStringProp.Value = htmlDoc.HTML;
                            }
                        }
                    }

                }
            }
            catch
            {

            }

        }

        public void ImageVault_OnExportingPage(object sender, System.EventArgs e)
        {
            // Nothing happens unless both the physical and virtual mirroring paths are set.
            if (DataFactory.Instance.MirroringPhysicalPath == null ||
                DataFactory.Instance.MirroringPhysicalPath.Trim().Length == 0)
            {
                return;
            }

            if (DataFactory.Instance.MirroringVirtualPath == null ||
                DataFactory.Instance.MirroringVirtualPath.Trim().Length == 0)
            {
                return;
            }

            // The try wraps the whole loop, so one exception ends processing of all remaining
            // pages and properties.
            try
            {
                if (sender is DataExporter)
                {
                    DataExporter exporter = sender as DataExporter;
                    if (exporter != null && exporter.DestinationPages != null)
                    {
                        for (int j = 0; j < exporter.DestinationPages.Count; j++)
                        {
                            EPiServer.Core.PageData page = exporter.DestinationPages[j];

                            // The stored page is loaded to read each property's raw type name. A
                            // type name containing "imagestorenet" marks an ImageVault property.
                            EPiServer.Core.PageData editPage = EPiServer.Global.EPDataFactory.GetPage(page.PageLink, EPiServer.Security.AccessControlList.NoAccess);

                            if (page != null)
                            {
                                for (int i = 0; i < page.Property.Count; i++)
                                {
                                    PropertyData data = page.Property[i];
                                    PropertyData editData = editPage.Property[data.Name];

                                    string propType = null;
                                    RawProperty raw = editData.ToRawProperty();
                                    if (raw != null)
                                    {
                                        propType = raw.TypeName;
                                        if (propType != null)
                                        {
                                            propType = propType.ToLower();
                                        }
                                    }

                                    bool changed = false;
                                    if (data is PropertyLongString)
                                    {
                                        // A long string that is not an ImageVault type is treated
                                        // as HTML. If the type name is null, neither branch runs
                                        // and the value is left unchanged.
                                        if (propType != null && propType.IndexOf("imagestorenet") == -1)
                                        {
                                            string htmlString = ((PropertyLongString)data).LongString;
                                            if (htmlString != null)
                                            {
                                                HtmlParser htmlParser = new HtmlDomainTreeParser(false, false);
                                                HtmlDocument htmlDoc = htmlParser.Parse(data.Value as string);

                                                HtmlNodeCollection imgNodes = htmlDoc.Nodes.FindByName("img");
                                                if (imgNodes != null)
                                                {
                                                    for (int k = 0; k < imgNodes.Count; k++)
                                                    {
                                                        HtmlElement element = imgNodes[k] as HtmlElement;
                                                        if (element != null)
                                                        {
                                                            HtmlAttribute htmlAttrSrc = element.Attributes["src"];
                                                            if (htmlAttrSrc != null && htmlAttrSrc.Value != null)
                                                            {
                                                                UrlBuilder ub = UrlBuilder.ParseUrl(htmlAttrSrc.Value);
                                                                if (ub != null)
                                                                {
                                                                    // The URL is resolved to a file on disk.
                                                                    // ParseUrlAndGetImage can throw for an ImageVault
                                                                    // URL whose file is missing.
                                                                    FileInfo fil = ParseUrlAndGetImage(htmlAttrSrc.Value);
                                                                    if (fil != null)
                                                                    {
                                                                        fil.Refresh();
                                                                        if (fil.Exists)
                                                                        {
                                                                            // The name is built from the site name and every URL
                                                                            // parameter, so the same request always gives the
                                                                            // same name. That lets an earlier copy be reused.
                                                                            string newFileName = EPiServer.Global.EPConfig.SiteName + "_" +
                                                                                ub.Id + "_" +
                                                                                ub.ConversionFormatId + "_" +
                                                                                ub.Scope + "_" +
                                                                                ub.Width + "_" +
                                                                                ub.Height + "_" +
                                                                                (ub.PreserveAspectRatio ? "0" : "1") + "_" +
                                                                                ub.CompressionQuality + "_" +
                                                                                ub.Dpi + "_" +
                                                                                (ub.ICCProfile == null ? "none" : ub.ICCProfile) + "_" +
                                                                                (ub.Filename == null ? "none" : ub.Filename) +
                                                                                fil.Extension;

                                                                            DirectoryInfo destDir = new DirectoryInfo(DataFactory.Instance.MirroringPhysicalPath);
                                                                            FileInfo destFil = new FileInfo(Path.Combine(destDir.FullName, newFileName));
                                                                            // Throws if the combined name resolves outside the
                                                                            // mirroring folder, for example when the file name
                                                                            // taken from the URL contains directory parts.
                                                                            ValidatePath(destDir.FullName, destFil.FullName);

                                                                            if (!destFil.Exists)
                                                                            {
                                                                                fil.CopyTo(destFil.FullName, true);
                                                                            }

                                                                            string newVirtPath = DataFactory.Instance.MirroringVirtualPath;
                                                                            if (!newVirtPath.EndsWith("/"))
                                                                            {
                                                                                newVirtPath += "/";
                                                                            }

                                                                            // The tag now points at the mirrored copy under the
                                                                            // virtual path, with exactly one slash between the
                                                                            // two parts.
                                                                            htmlAttrSrc.Value = newVirtPath + destFil.Name;
                                                                            changed = true;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                // Links go through the same copy-and-rewrite steps
                                                // using href, so linked ImageVault files are
                                                // mirrored too.
                                                HtmlNodeCollection linkNodes = htmlDoc.Nodes.FindByName("a", true);
                                                if (linkNodes != null)
                                                {
                                                    for (int k = 0; k < linkNodes.Count; k++)
                                                    {
                                                        HtmlElement element = linkNodes[k] as HtmlElement;
                                                        if (element != null)
                                                        {
                                                            HtmlAttribute htmlAttrSrc = element.Attributes["href"];
                                                            if (htmlAttrSrc != null && htmlAttrSrc.Value != null)
                                                            {
                                                                UrlBuilder ub = UrlBuilder.ParseUrl(htmlAttrSrc.Value);
                                                                if (ub != null)
                                                                {
                                                                    FileInfo fil = ParseUrlAndGetImage(htmlAttrSrc.Value);
                                                                    if (fil != null)
                                                                    {
                                                                        fil.Refresh();
                                                                        if (fil.Exists)
                                                                        {
                                                                            string newFileName = 
                                                                                EPiServer.Global.EPConfig.SiteName + "_" +
                                                                                ub.Id + "_" +
                                                                                ub.ConversionFormatId + "_" +
                                                                                ub.Scope + "_" +
                                                                                ub.Width + "_" +
                                                                                ub.Height + "_" +
                                                                                (ub.PreserveAspectRatio ? "0" : "1") + "_" +
                                                                                ub.CompressionQuality + "_" +
                                                                                ub.Dpi + "_" +
                                                                                (ub.ICCProfile == null ? "none" : ub.ICCProfile) + "_" +
                                                                                (ub.Filename == null ? "none" : ub.Filename) +
                                                                                fil.Extension;

                                                                            DirectoryInfo destDir = new DirectoryInfo(DataFactory.Instance.MirroringPhysicalPath);
                                                                            FileInfo destFil = new FileInfo(Path.Combine(destDir.FullName, newFileName));
                                                                            ValidatePath(destDir.FullName, destFil.FullName);

                                                                            if (!destFil.Exists)
                                                                            {
                                                                                fil.CopyTo(destFil.FullName, true);
                                                                            }

                                                                            string newVirtPath = DataFactory.Instance.MirroringVirtualPath;
                                                                            if (!newVirtPath.EndsWith("/"))
                                                                            {
                                                                                newVirtPath += "/";
                                                                            }

                                                                            htmlAttrSrc.Value = newVirtPath + destFil.Name;
                                                                            changed = true;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                if (changed)
                                                {
                                                    // The property is rewritten only if some img or a
                                                    // tag was changed.
                                                    data.Value = htmlDoc.HTML;
                                                }
                                            }
                                        }
                                        else if (propType != null && propType.IndexOf("imagestorenet") > -1)
                                        {
                                            // ImageVault-typed properties are cleared on the
                                            // exported copy rather than carried over.
                                            data.Value = null;
                                        }
                                    }
                                    else if (propType != null && propType.IndexOf("imagestorenet") > -1)
                                    {
                                        data.Value = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                int l = s.Length;
                string a = l.ToString();
                l = int.Parse(a);
            }
        }

        /// <summary>
        /// Resolves a URL to a FileInfo. For ImageVault URLs it picks the storage folder and file
        /// name, converting the image when the URL asks for a format. It can change ub while doing
        /// so. For other URLs it maps the path on the current request, and any failure there gives
        /// null.
        /// </summary>
        internal static FileInfo ParseUrlAndGetImage(string url)
        {
            FileInfo fil = null;
            if (url == null)
            {
                return null;
            }

            UrlBuilder ub = UrlBuilder.ParseUrl(url);

            if (ub != null)
            {
                ImageStoreNET.CMS.Data.User user = DataFactory.Instance.SystemUser;

                DataObjectBase data = null;

                if (ub.Id > 0)
                {
                    DataObject dataObject = null;
                    // Only positive ids are looked up. Otherwise data stays null.
                    DataFactory.Instance.GetDataObject(ub.Id, out dataObject);
                    data = dataObject;
                }

                int storageID = 0;
                // Temporary URLs skip this branch and are resolved only through the fallback
                // below.
                if (ub.StorageType != ImageStorageTypes.Temporary)
                {

                    if (ub.HasScope(ImageScopes.LinkIconImage))
                    {
                        if (data == null || !(data is DataObject))
                            throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
                        ub.Filename = data.Filename;
                    }
                    else if (ub.StorageType == ImageStorageTypes.Original)
                    {
                        if (data == null || !(data is DataObject))
                            throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");
                        ub.Filename = data.Filename;
                        // A history id replaces data with that older version, and its file name is
                        // used instead.
                        if (ub.HistoryId > 0)
                        {
                            data = ((DataObject)data).History.GetByHistoryId(ub.HistoryId);
                            ub.Filename = data.Filename;
                        }
                        else if (data.IsImage)
                        {
                            DataObject img = data as DataObject;
                            ConversionFormat requestedConversionFormat = GetRequestedConversionFormat(ub);

                            if (!requestedConversionFormat.IsOriginal)
                            {
                                if (requestedConversionFormat.ConversionFormatType == ConversionFormatTypes.WebSafe)
                                {
                                    // A WebSafe format that changes neither size, DPI nor ICC
                                    // profile is replaced by the original when the image is a GIF,
                                    // so the GIF is used as stored.
                                    if ((requestedConversionFormat.Width == 0 || requestedConversionFormat.Width == img.Width)
                                        && (requestedConversionFormat.Height == 0 || requestedConversionFormat.Height == img.Height)
                                        && (requestedConversionFormat.DPI == 0 && requestedConversionFormat.ICCProfile == null))
                                    {
                                        if (IsImageGif(img))
                                        {
                                            requestedConversionFormat = ConversionFormat.Original;
                                        }
                                    }
                                }
                            }

                            // With no size, format, free-text or image scope, and an extension
                            // listed as not convertible, the original file is used.
                            if ((ub.Width == 0 && ub.Height == 0 && ub.ConversionFormatId == 0 && !ub.HasScope(ImageScopes.FreeText) && !ub.HasScope(ImageScopes.FreeTextRestricted) && !IsImageScope(ub.Scope))
                                && DataFactory.Instance.NoneConvertableFileTypes.GetIndex(img.OriginalFileExtension) > -1)
                            {
                                //image is not convertable and no conversion format given
                                ub.StorageType = ImageStorageTypes.Original;
                            }
                            else if (!requestedConversionFormat.IsOriginal)
                            {
                                // A format without an id is matched to a system format. Its id
                                // picks the Converted subfolder that GetFile searches.
                                if (requestedConversionFormat.ConversionFormatId <= 0)
                                {
                                    requestedConversionFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(requestedConversionFormat);
                                }

                                DataObjectWrapper dowImage = new DataObjectWrapper(img, ub.StorageType);
                                fil = ImageUtil.ConvertDataObject(requestedConversionFormat, dowImage);
                                storageID = requestedConversionFormat.ConversionFormatId;
                                ub.StorageType = ImageStorageTypes.Converted;
                                ub.Filename = fil.Name;
                            }

                            // A file that is not found here makes GetFile throw rather than return
                            // null.
                            fil = GetFile(ub.Filename, ub.StorageType, user, storageID);
                        }
                    }
                }

                // Reached for temporary storage, for non-original storage, and for originals that
                // are not images.
                if (fil == null)
                {
                    if (!ub.Download)
                    {
                        DataObjectFormatInformation dataFormat = null;

                        // Without a data object, the file is located first and the format details
                        // are built from the URL id.
                        if (data == null)
                        {
                            fil = GetFile(ub.Filename, ub.StorageType, user, storageID);
                            dataFormat = new DataObjectFormatInformation(ub.Id);
                        }
                        else
                        {
                            dataFormat = data.FormatInfo;
                        }

                        // A non-image shown in an image scope, or any link-icon request, is
                        // redirected to the icon for its file extension.
                        if ((!(dataFormat.IsImage) && IsImageScope(ub.Scope)) || ub.HasScope(ImageScopes.LinkIconImage))
                        {
                            //this url cant be parsed. fix it and rewrite it to an extension icon
                            ub.StorageType = ImageStorageTypes.Extensions;

                            if (ub.HasScope(ImageScopes.LinkIconImage))
                            {
                                ub.Width = DataFactory.Instance.LinkIconWidth;
                                ub.Height = DataFactory.Instance.LinkIconHeight;
                            }

                            string ext = "";
                            // For "report.pdf" the extension is "pdf". The first file in the
                            // Extensions folder matching "pdf.*" is used, or "unknown.gif" if none
                            // matches.
                            int lastIndex = ub.Filename.LastIndexOf(".");
                            int ind = lastIndex;
                            if (lastIndex != -1 && ind < ub.Filename.Length)
                            {
                                ext = ub.Filename.Substring(ind + 1);
                            }

                            DirectoryInfo extensionFolder = new DirectoryInfo(GetFolderPath(ImageStorageTypes.Extensions, null, 0));
                            FileInfo[] fils = extensionFolder.GetFiles(ext + ".*");

                            if (fils.Length > 0)
                            {
                                ub.Filename = fils[0].Name;
                            }
                            else
                            {
                                ub.Filename = "unknown.gif";
                            }
                        }

                    }

                    fil = GetFile(ub.Filename, ub.StorageType, user, storageID);
                    // This call may also change ub's width, height and format type.
                    ConversionFormat requestedConversionFormat = GetRequestedConversionFormat(ub);

                    if (!requestedConversionFormat.IsOriginal)
                    {

                        // Edited images are converted from the edited file itself, into the
                        // Converted subfolder of the format id.
                        if (ub.StorageType == ImageStorageTypes.Edited)
                        {
                            if (requestedConversionFormat.ConversionFormatId <= 0)
                            {
                                requestedConversionFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(requestedConversionFormat);
                            }
                            FileInfo filCon = ImageUtil.ConvertDataObject(requestedConversionFormat, new DataObjectWrapper(data, ub.StorageType, fil));
                            storageID = requestedConversionFormat.ConversionFormatId;

                            ub.Filename = filCon.Name;
                            fil = filCon;

                        }
                        else
                        {
                            // Other storage types are converted by DataFactory into the user's
                            // temporary folder, and the returned name is looked up there.
                            string fileName = DataFactory.Instance.ConvertImage(fil.Name, requestedConversionFormat, ub.StorageType, user, ImageScopes.None);

                            fil = GetFile(fileName, ImageStorageTypes.Temporary, user, 0);
                        }
                    }

                }
            }
            else
            {
                //maybe this url isnt a imagevault url at all. Lets try to locate the imagefile..


                //get the file
                try
                {
                    // An absolute URL is cut to its path so MapPath can map it under the site
                    // root.
                    if (url.IndexOf("://") > -1)
                    {
                        //convert to a relative url
                        Uri o = new Uri(url);
                        if (o.AbsolutePath != null)
                        {
                            url = o.AbsolutePath;
                        }
                    }

                    if (url != null && url.IndexOf("://") > -1)
                    {
                        //convert to a relative url
                        Uri o = new Uri(url);
                        if (o.AbsolutePath != null)
                        {
                            url = o.AbsolutePath;
                        }
                    }

                    // Outside a request HttpContext.Current is null. The exception is caught and
                    // null is returned.
                    string newUrl = HttpContext.Current.Server.MapPath(url);
                    fil = new FileInfo(newUrl);
                }
                catch (Exception)
                {
                }
            }
            return fil;
        }

        /// <summary>
        /// Builds the format from the configured format id, or the original, then merges in the
        /// thumbnail formats the scope asks for and finally the URL's own parameters. It also
        /// updates ub's width, height and format type.
        /// </summary>
        private static ConversionFormat GetRequestedConversionFormat(UrlBuilder ub)
        {
            ConversionFormat conversionFormat = ConversionFormat.Original;
            if (ub.ConversionFormatId > 0)
            {
                conversionFormat = DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(ub.ConversionFormatId);
            }
            if (ub.HasScope(ImageScopes.IconThumbnail))
            {
                conversionFormat = conversionFormat.Merge(DataFactory.Instance.IconThumbnailFormat);
            }
            if (ub.HasScope(ImageScopes.SmallThumbnail))
            {
                conversionFormat = conversionFormat.Merge(DataFactory.Instance.SmallThumbnailFormat);
            }
            if (ub.HasScope(ImageScopes.BigThumbnail))
            {
                conversionFormat = conversionFormat.Merge(DataFactory.Instance.BigThumbnailFormat);
            }
            if (ub.HasScope(ImageScopes.SystemRestricted))
            {
                int w = DataFactory.Instance.MaxImageWidth;
                int h = DataFactory.Instance.MaxImageHeight;
                // Zero means unset. URL 0 with max 800 gives 800, URL 1200 with max 800 gives 800,
                // and max 0 keeps the URL value.
                ub.Width = ub.Width == 0 ? w : w == 0 ? ub.Width : Math.Min(ub.Width, w);
                ub.Height = ub.Height == 0 ? h : h == 0 ? ub.Height : Math.Min(ub.Height, h);
            }
            if (((int)ub.Scope & 390) > 0)
            {
                ub.ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes(ub.ConversionFormatType, ConversionFormatTypes.WebSafe);
            }

            // The URL's own size, DPI, aspect and sharpening values form a format that is merged
            // in last.
            ConversionFormat subParameterFormat = new ConversionFormat(0, null, ub.ConversionFormatType, ub.Height, ub.Width, ub.Dpi, ub.PreserveAspectRatio, ub.UnsharpMask, true);
            subParameterFormat.Download = ub.Download;
            conversionFormat = conversionFormat.Merge(subParameterFormat);
                    
            return conversionFormat;
        }

        /// <summary>
        /// True when the scope has all the bits of at least one of the listed scopes.
        /// </summary>
        private static bool IsImageScope(ImageScopes scope)
		{
			return    ContainsScope(ImageScopes.Big, scope)
				   || ContainsScope(ImageScopes.BigThumbnail, scope)
				   || ContainsScope(ImageScopes.Small, scope)
				   || ContainsScope(ImageScopes.SmallThumbnail, scope)
				   || ContainsScope(ImageScopes.SystemRestricted, scope)
				   || ContainsScope(ImageScopes.Icon, scope)
				   || ContainsScope(ImageScopes.IconThumbnail, scope)
				   || ContainsScope(ImageScopes.Thumbnail, scope)
				   || ContainsScope(ImageScopes.LinkIconImage, scope);
		}

		private static bool ContainsScope(ImageScopes scope1, ImageScopes scope2)
		{
            // True when every bit of scope1 is set in scope2. The flag being looked for is passed
            // first.
            bool ret = (scope1 & scope2) == scope1;
			return ret;
		}

        private static bool IsImageGif(DataObject image)
        {
            if (!image.IsImage)
            {
                return false;
            }
            if (image.OriginalFileExtension == null || image.OriginalFileExtension.Length == 0)
            {
                return false;
            }

            // Matches only an extension stored as "gif" in any case, with no leading dot.
            return image.OriginalFileExtension.ToLower().Equals("gif");
        }

        /// <summary>
        /// A file name that already exists as given, such as an absolute path, is used directly.
        /// Otherwise it is combined with the folder for the storage type. Either way it must lie in
        /// that folder, and a missing file throws ArgumentException.
        /// </summary>
        private static FileInfo GetFile(string filename, ImageStorageTypes type, ImageStoreNET.CMS.Data.User user, int storageID)
		{
			FileInfo fil = null;

            string folder = GetFolderPath(type, user, storageID);

            if (File.Exists(filename))
            {
                ValidatePath(folder, filename);

                fil = new FileInfo(filename);
            }
            else
            {
                ValidatePath(folder, Path.Combine(folder, filename));

                fil = new FileInfo(Path.Combine(folder, filename));
            }

			if(!fil.Exists)
			{
				throw new ArgumentException("File " + fil.FullName + " does not exist");
			}

			return fil;
		}

		private static void ValidatePath(string parentPath, string fileName)
		{
			DirectoryInfo parentDirectory = new DirectoryInfo(parentPath);
			FileInfo file = new FileInfo(fileName);

			// Lowercased names with trailing separators trimmed are compared. FullName has already
			// resolved ".." segments.
			string parentFullName = parentDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar).ToLower();
			string fileDirectoryName = file.DirectoryName.TrimEnd(Path.DirectorySeparatorChar).ToLower();

			// The separator in the prefix test stops a sibling such as "C:\img2" from matching
			// "C:\img". Subfolders of the parent are accepted.
			if(!(fileDirectoryName == parentFullName || fileDirectoryName.StartsWith(parentFullName + Path.DirectorySeparatorChar)))
			{
				throw new ApplicationException("Security exception! File " + file.FullName + " is not in the " + parentDirectory.FullName + " folder");
			}
		}

        /// <summary>
        /// Converted and ShoppingOrder paths end in a numeric id subfolder, and Temporary ends in a
        /// subfolder named after the user, so it needs a non-null user. Any type not listed throws
        /// NotSupportedException.
        /// </summary>
        private static string GetFolderPath(ImageStorageTypes type, ImageStoreNET.CMS.Data.User user, int id)
        {
            switch (type)
            {
                case ImageStorageTypes.Original:
                    return DataFactory.Instance.ImageFolder.FullName;
                case ImageStorageTypes.Converted:
                    return DataFactory.Instance.ConversionFormatImageFolder.FullName + Path.DirectorySeparatorChar + id;
                case ImageStorageTypes.Edited:
                    return DataFactory.Instance.EditedImageFolder.FullName;
                case ImageStorageTypes.External:
                    return DataFactory.Instance.ExternalImageFolder.FullName;
                case ImageStorageTypes.Temporary:
                    return Path.Combine(DataFactory.Instance.TempImageFolder.FullName, user.Name);
                case ImageStorageTypes.ShoppingOrder:
                    return DataFactory.Instance.ShoppingOrderFolder.FullName + Path.DirectorySeparatorChar + id;
                case ImageStorageTypes.Extensions:
                    return Path.Combine(DataFactory.Instance.ImageFolder.FullName, "Extensions");
                default:
                    throw new NotSupportedException("ImageStorageType " + type + " is not supported");
            }
        }
	}
}
