/*
 * Hooks an image-vault plugin into the EPiServer page lifecycle and keeps its records of which
 * images each page version uses. The first module Init subscribes to the page created, saved,
 * saving and deleted events and to the export event, and makes sure five scheduled jobs exist; the
 * last Dispose unsubscribes. Saving rewrites img sources in long-string HTML so their vault URLs
 * carry the pixel size given by style or width/height attributes, while saved or created pages
 * have their image references collected and diffed against the stored list. During export,
 * referenced vault files are resolved to physical files by ParseUrlAndGetImage, copied to a mirror
 * folder and the HTML pointed at the mirror's virtual path.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.IO;
using System.Collections.Generic;

using Se.AlteTec;
using Se.AlteTec.Text;
using Se.AlteTec.Web.MILHtml;

using EPiServer;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAccess;
using EPiServer.Enterprise;

using ImageStoreNET;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Developer.WebControls;

using DataFactory = ImageStoreNET.Classes.Data.DataFactory;

namespace ImageStoreNET {
	/// <summary>
	/// IHttpModule requisited startup class
	/// </summary>
	public class PluginStartup : IHttpModule
	{
		#region Static private members

		/// <summary>
		/// Delegates are kept in static fields so the Dispose that brings the instance count to
		/// zero removes the same delegate objects that the first Init added.
		/// </summary>
		static PageEventHandler ImageVault_OnDeletedPageHandler = null;
		static PageEventHandler ImageVault_OnSavedPageHandler = null;
		static PageEventHandler ImageVault_OnSavePageHandler = null;
		/// <summary>
		/// Counts live module instances. ASP.NET calls Init once per HttpApplication object it
		/// creates, so only the call that takes this from 0 to 1 registers anything, and only the
		/// Dispose that brings it back to 0 tears down.
		/// </summary>
		static int _instanceCount = 0;
		static object _instanceCountLocker = new object();
		/// <summary>
		/// Set once job registration succeeds; if registration throws it stays false, and the next
		/// Init that finds the count at 1 tries again.
		/// </summary>
		static bool scheduleJobsRegistered = false;

		#endregion

		#region IHttpModule Members
		/// <summary>
		/// Handles the Init event
		/// </summary>
		/// <param name="objApp"></param>
		public void Init(HttpApplication objApp)
		{
			// The whole setup runs under the lock, so a concurrent Init on another thread waits
			// until the handlers are hooked before it increments and returns.
			lock(_instanceCountLocker)
			{
				_instanceCount++;
				//Make sure that only one instance in the application are created
				if (_instanceCount > 1)
					return;
				
				//*******************************
				// EPiServer Event handlers
				//*******************************

				ImageVault_OnDeletedPageHandler = new PageEventHandler(ImageVault_OnDeletedPage);
				ImageVault_OnSavedPageHandler = new PageEventHandler(ImageVault_OnSavedPage);
				ImageVault_OnSavePageHandler = new PageEventHandler(ImageVault_OnSavingPage);
			
				// The size restriction component is only started when a positive limit is
				// configured, and it receives only the first HttpApplication passed here; Dispose
				// uses the same check to decide whether to dispose it.
				if (DataFactory.Instance.MaxImageDataSizeRestriction > 0)
				{
					DataFactory.Instance.SizeRestrictionInstance.Init(objApp);
				}
			
				//***********************************************
				// Hook up the event handlers
				//***********************************************
				Global.EPDataFactory.CreatedPage += ImageVault_OnSavedPageHandler;
				// SavedPage reuses the handler just attached to CreatedPage, since both only need
				// the stored image references rebuilt from the page.
				Global.EPDataFactory.SavedPage += ImageVault_OnSavedPageHandler;
				Global.EPDataFactory.DeletedPage += ImageVault_OnDeletedPageHandler;
				Global.EPDataFactory.SavingPage += ImageVault_OnSavePageHandler;
				
				//***********************************************
				// export/import-events
				//***********************************************
				EPiServer.Enterprise.DataExporter.Exporting += new EventHandler(ImageVault_OnExportingPage);

				//*******************************
				// Since EPiServer initatilazation
				// is complete we can start
				// register scheduled jobs
				//*******************************
				if (!scheduleJobsRegistered)
				{
					// Any exception from registration is swallowed so a scheduler or database
					// failure does not stop the module from starting; the flag then stays false.
					try
					{
						if (RegisterScheduleJobs())
							scheduleJobsRegistered = true;
					}
					catch{}
				}
			}
		}
		
		
		
		/// <summary>
		/// Handles the Dispose event (where resources are released)
		/// </summary>
		public void Dispose()
		{
			lock(_instanceCountLocker)
			{
				// Mirrors Init: each Dispose decrements, and only the one that reaches zero
				// unhooks the handlers, after which a new Init would act as the first instance
				// again.
				_instanceCount--;
				//Dispose only on last dispose
				if (_instanceCount > 0)
					return;

				if (DataFactory.Instance.MaxImageDataSizeRestriction > 0)
				{
					DataFactory.Instance.SizeRestrictionInstance.Dispose();
				}

				//*******************************
				// Remove EPiServer Event handlers
				//*******************************
				
				
				Global.EPDataFactory.CreatedPage -= ImageVault_OnSavedPageHandler;
				Global.EPDataFactory.SavedPage -= ImageVault_OnSavedPageHandler;
				Global.EPDataFactory.DeletedPage -= ImageVault_OnDeletedPageHandler;	
				Global.EPDataFactory.SavingPage -= ImageVault_OnSavePageHandler;

				//***********************************************
				// export/import-events
				//***********************************************
				EPiServer.Enterprise.DataExporter.Exporting -= new EventHandler(ImageVault_OnExportingPage);
			}
		}
		#endregion

		#region Private methods
		

		/// <summary>
		/// Rebuilds the usage records for one page version: it collects every image reference found
		/// in the page's properties into addList, loads what is already stored into removeList,
		/// cancels out entries present in both, then inserts what is left of addList and clears
		/// what is left of removeList.
		/// </summary>
		private void UpdateUsedImages(PageData page)
		{
			int pageId = page.PageLink.ID;
			int workPageId = page.PageLink.WorkID;

			UsedImageList addList = new UsedImageList();
			UsedImageList removeList = new UsedImageList();
			DataFactory.Instance.GetUsedImages(pageId, workPageId, removeList);
			
			// Each property is tested against the types in this order and handled only by the
			// first branch that matches, so the specific property types must stay above the
			// general long-string and string branches.
			for (int index = 0; index < page.Property.Count; index++)
			{
				PropertyData pd = page.Property[index];
				int pageDefinitionId = pd.PageDefinitionID;
				if (!pd.IsPropertyData)
					continue;

				///We have an image collection property (multiple images)
				if (pd is ImageStoreNET.CMS.IImageVaultTraceableContent)
				{
					ImageStoreNET.CMS.IImageVaultTraceableContent traceableContent = pd as ImageStoreNET.CMS.IImageVaultTraceableContent;
					List<string> urls = traceableContent.UsedFileURLList;
					if (urls != null && urls.Count > 0)
					{
						foreach (string url in urls)
						{
							// Only URLs that parse as vault URLs with a positive id are recorded,
							// and the original URL text is stored with the entry.
							UrlBuilder ub = UrlBuilder.ParseUrl(url);
							if (ub != null && ub.Id > 0)
								addList.Add(new UsedImage(-1, pageId, workPageId, pageDefinitionId, ub.Id, url));
						}
					}
				}
				else if (pd is ImageType)
				{
					ImageType customProperty = (ImageType)pd;
					object customPropertyValue = customProperty.Value;
					string data = "";
					if (customPropertyValue != null)
						data = customPropertyValue.ToString();
					// A null value becomes an empty string, and AddUsedImages scans the text for
					// vault image references.
					AddUsedImages(addList, data, pageId, workPageId, pageDefinitionId);
				}
				else if (pd is PropertyImageVaultFileList)
				{
					PropertyLongString customProperty = (PropertyLongString)pd;
					object customPropertyValue = customProperty.Value;
					string data = "";
					if (customPropertyValue != null)
						data = customPropertyValue.ToString();
					
					StringTokenizerFactory stf = new StringTokenizerFactory();
					string[] ids = stf.Tokenize(data, new string[] { "," }).Split();

					foreach (string id in ids)
					{
						int tempId = 0;
						try
						{
							tempId = Int32.Parse(id);
						}
						catch (Exception ex)
						{}
						// An id that fails to parse, or is 0, leaves tempId at 0 and records
						// nothing: for tokens "12", "x" and "7" only ids 12 and 7 are added, each
						// with an empty URL.
						if (tempId != 0)
							addList.Add(new UsedImage(-1, pageId, workPageId, pageDefinitionId, tempId, ""));
					}
					
				}
				else if (pd is PropertyLongString)
				{
					PropertyLongString customProperty = (PropertyLongString)pd;
					object customPropertyValue = customProperty.Value;
					string data = "";
					if (customPropertyValue != null)
						data = customPropertyValue.ToString();
					AddUsedImages(addList, data, pageId, workPageId, pageDefinitionId);
				}
				else if (pd is EPiServer.SpecializedProperties.PropertyImageUrl)
				{
					// Image URL properties are read through PropertyString and scanned like free
					// text, so the URL only counts if AddUsedImages finds a vault reference in it.
					PropertyString customProperty = (PropertyString)pd;
					string data = "";
					if (customProperty != null)
					{
						object customPropertyValue = customProperty.Value;
						if (customPropertyValue != null)
							data = customPropertyValue.ToString();
					}
					AddUsedImages(addList, data, pageId, workPageId, pageDefinitionId);
				}
				else if (pd is PropertyImageVaultFile)
				{
					// The single-file property holds the image id as a number; its text form is
					// parsed back, and 0 or a non-numeric value records nothing.
					PropertyNumber customProperty = (PropertyNumber)pd;
					string data = "";
					if (customProperty != null)
					{
						object customPropertyValue = customProperty.Value;
						if (customPropertyValue != null)
							data = customPropertyValue.ToString();
					}
					int tempId = 0;
					try
					{
						tempId = Int32.Parse(data);
					}
					catch (Exception ex)
					{}
					if (tempId != 0)
						addList.Add(new UsedImage(-1, pageId, workPageId, pageDefinitionId, tempId, ""));
				}
				else if (pd is PropertyString)
				{
					PropertyString customProperty = (PropertyString)pd;
					object customPropertyValue = customProperty.Value;
					string data = "";
					if (customPropertyValue != null)
						data = customPropertyValue.ToString();
					AddUsedImages(addList, data, pageId, workPageId, pageDefinitionId);
				}
			}

			
			// Entries already stored and found again cancel out: for stored {A, B} and found {B,
			// C}, B is dropped from both lists, so C is inserted and A is cleared. Matching uses
			// page, work page, property definition, image id and URL. The i-- keeps the loop on
			// the element that RemoveAt shifted into slot i.
			for (int i = 0; i < removeList.Count; i++)
			{
				UsedImage toRemove = removeList[i];
				UsedImage matchingImage = addList.GetMatchingImage(-1, toRemove.PageId, toRemove.WorkPageId, toRemove.PageDefinitionId, toRemove.OriginalId, toRemove.Url);
				if (matchingImage != null)
				{
					addList.Remove(matchingImage);
					removeList.RemoveAt(i);
					i--;
				}
			}

			DataFactory.Instance.UpdateUsedImages(addList);
			// removeList now holds only references that vanished from the page, so just those rows
			// are cleared for this page version.
			DataFactory.Instance.ClearUsedImages(pageId, workPageId, removeList);
		}


		private void DeleteUsedImages(int pageId, int workPageId)
		{
			// Used by the delete handler with no list; what a null list and the given work page id
			// select is decided by ClearUsedImages.
			DataFactory.Instance.ClearUsedImages(pageId, workPageId, null);
		}
		
		public void AddUsedImages(UsedImageList images, string parseData, int pageId, int workPageId, int pageDefinitionId)
		{
			// Every reference returned is added without an id check, with the URL rebuilt by
			// UrlBuilder.ToString rather than copied from the source text.
			UrlBuilder[] imageUrls = UrlBuilder.ParseDataForImageReferences(parseData);
			foreach (UrlBuilder ub in imageUrls)
			{
				images.Add(new UsedImage(-1, pageId, workPageId, pageDefinitionId, ub.Id, ub.ToString()));
			}
		}

		#endregion


		#region Schedule job registration stuff

		/// <summary>
		/// Registers the schedule jobs using EPiServer's API
		/// These jobs are started 5 to 25 minutes after
		/// EPiServer has been initialized
		/// If an error occurs an ordinary exception is thrown
		/// </summary>
		/// <returns>Returns true=RegisterScheduleJobs if no errors occured.</returns>
		private bool RegisterScheduleJobs()
		{
			// Each job is checked with its own default interval and first-run delay: conversion
			// daily after 5 minutes, import every 5 weeks after 10, cleanup hourly after 15,
			// archiver notification hourly after 20 and shopping every 2 weeks after 25. An
			// exception from any call skips the rest and ends in the catch in Init.
			FixScheduleJob("ImageStoreNET.Scheduler.ConversionJob", "ImageVault_ConversionJob", 
				ScheduledIntervalType.Days, 1, "ImageVault conversion job", 5 );

			FixScheduleJob("ImageStoreNET.Scheduler.ImportJob", "ImageVault_ImportJob", 
				ScheduledIntervalType.Weeks, 5, "ImageVault import job", 10);

			FixScheduleJob("ImageStoreNET.Scheduler.CleanupJob", "ImageVault_CleanupJob", 
				ScheduledIntervalType.Hours, 1, "ImageVault Cleanup Job", 15);

			FixScheduleJob("ImageStoreNET.Scheduler.ArchiverNotificationJob", "ImageVault_ArchiverNotificationJob", 
				ScheduledIntervalType.Hours, 1, "ImageVault archiver notification job", 20);

			FixScheduleJob("ImageStoreNET.Scheduler.ShoppingJob", "ImageVault_ShoppingJob", 
				ScheduledIntervalType.Weeks, 2, "ImageVault shopping job", 25);

			// Only reached when all five calls completed, so true means every job was checked.
			return true;
		}

		/// <summary>
		/// Fixes a ScheduleJob
		/// </summary>
		/// <param name="typename">Name of the type to look for.</param>
		/// <param name="oldName">Name of the old.</param>
		/// <param name="intervalType">Type of the interval.</param>
		/// <param name="intervalLength">Length of the interval.</param>
		/// <param name="translateFallbackName">English name used by ImageVault to show the status page in EPiServer.</param>
		/// <param name="nextExecInMinutes">Minutes to wait before the first execution.</param>
		private void FixScheduleJob(string typename, string oldName, ScheduledIntervalType intervalType, int intervalLength, string translateFallbackName, int nextExecInMinutes)
		{
			// Every scheduled job is listed and matched on the exact, case-sensitive type name.
			ScheduledJobCollection jobCollection = ScheduledJob.List();
			ScheduledJobCollection matchingJobs = new ScheduledJobCollection();

			foreach (ScheduledJob job in jobCollection)
			{
				if (job.TypeName.Equals(typename))
				{
					matchingJobs.Add(job);
				}
			}

			// With duplicates, jobs with no name or with the given old name are deleted from the
			// scheduler database; if that deletes all of them, the count drops to 0 and a new job
			// is created below.
			if (matchingJobs.Count > 1)
			{
				for (int i = 0; i < matchingJobs.Count; i++)
				{
					ScheduledJob matchingJob = matchingJobs[i];
					if (matchingJob.Name == null || matchingJob.Name.Equals(oldName))
					{
						new SchedulerDB().Remove(matchingJob.ID);
						matchingJobs.RemoveAt(i);
						i--;
					}
				}
				// Survivors beyond one are dropped only from this local list, not from the
				// database, leaving the last remaining match as the job to update.
				while (matchingJobs.Count > 1)
				{
					matchingJobs.RemoveAt(0);
				}
			}
			
			if (matchingJobs.Count == 1)
			{
				ScheduledJob workJob = matchingJobs[0];
				bool fixed_scheduled_job = false;
				// Each missing setting is filled with the default passed in, and the job is saved
				// only if at least one was filled, so an existing non-zero interval, interval type
				// or next run time is kept.
				if (workJob.IntervalLength == 0)
				{
					workJob.IntervalLength = intervalLength;
					fixed_scheduled_job = true;
				}
				if (workJob.IntervalType == ScheduledIntervalType.None)
				{
					workJob.IntervalType = intervalType;
					fixed_scheduled_job = true;
				}
				if (!workJob.MethodName.Equals("Execute"))
				{
					workJob.MethodName = "Execute";
					fixed_scheduled_job = true;
				}
				// DateTime.MinValue marks a job with no next run; it is scheduled
				// nextExecInMinutes from now in local time.
				if (workJob.NextExecution == DateTime.MinValue)
				{
					workJob.NextExecution = DateTime.Now.AddMinutes(nextExecInMinutes);
					fixed_scheduled_job = true;
				}
				if (fixed_scheduled_job)
					workJob.Save();
			}
			else
			{
				// With no match, an enabled job is created that calls a static Execute method on
				// the type in the ImageStoreNET assembly.
				ScheduledJob job = new ScheduledJob();
				job.MethodName = "Execute";
				job.AssemblyName = "ImageStoreNET";
				job.TypeName = typename;
				job.IsEnabled = true;
				job.IntervalLength = intervalLength;
				job.IntervalType = intervalType;
				job.IsStaticMethod = true;
				// The display name is looked up under /ImageStoreEPi/Scheduler/<type
				// name>/displayname, falling back to the English text the caller gave.
				job.Name = EPiServer.Global.EPLang.TranslateFallback(
					string.Format("/ImageStoreEPi/Scheduler/{0}/displayname", typename), 
					translateFallbackName, "EN");
				job.NextExecution = DateTime.Now.AddMinutes(nextExecInMinutes);
				job.Save();
			}
		}

		#endregion

		#region EPiServer event handler methods

		/// <summary>
		/// Eventhandler for IPage DELETE - called when a page is removed from the IPage envorinmet
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ImageVault_OnDeletedPage(object sender, PageEventArgs e)
		{
			// Clears usage for the page id with -1 as the work page id; how -1 is read is up to
			// ClearUsedImages.
			DeleteUsedImages(e.PageLink.ID, -1);
		}

		/// <summary>
		/// Eventhandler for IPage SAVE - called when a page has been created or saved in the
		/// IPage environment
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ImageVault_OnSavedPage(object sender, PageEventArgs e)
		{
			PageData currentPageData = e.Page;

			// When the event carries no page it is loaded by its link with the NoAccess argument;
			// if the result is still null nothing is recorded.
			if (currentPageData == null)
			{
				//No page sent to us - create it
				currentPageData = Global.EPDataFactory.GetPage(e.PageLink, EPiServer.Security.AccessControlList.NoAccess);
			}

			if (currentPageData != null)
				UpdateUsedImages(currentPageData);
		}

		/// <summary>
		/// Eventhandler for IPage PUT - called before the page is saved to the
		/// IPage environment
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ImageVault_OnSavingPage(object sender, PageEventArgs e)
		{
			//We do not always get the e.Page, so we must retrieve it from out pageid
			try
			{
				// The whole handler runs inside a try whose catch discards every exception, so
				// nothing thrown here reaches whoever raised SavingPage, and properties already
				// rewritten keep their new value.
				PageData pageData = e.Page;
				if (pageData == null)
				{
					pageData = Global.EPDataFactory.GetPage(e.PageLink);
				}

				if (pageData == null)
					return;

				int imageMaxHeight = DataFactory.Instance.MaxImageHeight;
				int imageMaxWidth = DataFactory.Instance.MaxImageWidth;
				// With AllowOverrideMaxImageSize set, both limits become 0, which the checks below
				// treat as no limit, so sizes are written unclamped.
				if (DataFactory.Instance.AllowOverrideMaxImageSize)
				{
					imageMaxHeight = 0;
					imageMaxWidth = 0;
				}

				for (int index = 0; index < pageData.Property.Count; index ++)
				{
					PropertyData pd = pageData.Property[index];
					if (!pd.IsPropertyData)
						continue;

					// ImageType and image list properties are skipped; only long-string properties
					// are rewritten, and every other type falls through unchanged.
					if (pd is ImageType)
						continue;
					if (pd is PropertyImageList)
						continue;
					
					string data = "";
					if (pd is PropertyLongString)
					{
						PropertyLongString customProperty = (PropertyLongString)pd;
						object customPropertyValue = customProperty.Value;
						if (customPropertyValue != null)
							data = customPropertyValue.ToString();

						HtmlParser htmlParser = new HtmlDomainTreeParser();
						HtmlDocument htmlDoc = htmlParser.Parse(data);

						HtmlNodeCollection nodes = htmlDoc.Nodes.FindByName("img", true);
						if (nodes != null && nodes.Count > 0)
						{
							int changeCount = 0;
							for (int i = 0; i < nodes.Count; i++)
							{
								bool alteredNode = false;
								HtmlNode node = nodes[i];
								HtmlElement element = node as HtmlElement;
								if (element != null)
								{
									HtmlAttribute tempSrcattr = element.Attributes["src"];
									if (tempSrcattr != null)
									{
										// Only images whose src parses as a vault URL are touched;
										// other img tags are left alone.
										UrlBuilder ub = UrlBuilder.ParseUrl(tempSrcattr.Value);
										if (ub != null)
										{
											HtmlAttribute imageStyleAttribute = element.Attributes["style"];
											int width = -1;
											int height = -1;
											string widthString = null;
											string heightString = null;
											if (imageStyleAttribute != null)
											{
												string imageStyle = imageStyleAttribute.Value;
												if (imageStyle != null)
												{
													imageStyle = imageStyle.ToLower();
													// The style is lowercased and parsed only if it
													// mentions width or height at all.
													if (imageStyle.IndexOf("width") > -1 || imageStyle.IndexOf("height") > -1)
													{
														Se.AlteTec.Web.HTMLElements.BeldaviaHTMLStyleList mhsl = Se.AlteTec.Web.HTMLElements.BeldaviaHTMLStyleList.Parse(imageStyle);
														widthString = mhsl.GetValueByName("width");
														heightString = mhsl.GetValueByName("height");
													}
												}
											}
											// Once the style supplies either dimension, the width
											// and height attributes are ignored. Only values
											// containing px are applied: "width:900px" with a max
											// width of 600 sets ub.Width to 600, while "width:50%"
											// sets nothing and, with the attribute branch skipped,
											// leaves the tag unchanged.
											if (widthString != null || heightString != null)
											{
												if (widthString != null && widthString.ToLower().IndexOf("px") > -1)
												{
													widthString = widthString.ToLower().Replace("px", "");
													width = StringUtil.ToInt32(widthString, -1);
													// ToInt32 is given -1 as its second argument and -1
													// means not set, so any result of 0 or more is
													// applied, a 0px width included.
													if (width > -1)
													{
														alteredNode = true;
														if (imageMaxWidth > 0)
														{
															if (width > imageMaxWidth)
																width = imageMaxWidth;
														}
														ub.Width = width;
													}
												}
												if (heightString != null && heightString.ToLower().IndexOf("px") > -1)
												{
													heightString = heightString.ToLower().Replace("px", "");
													height = StringUtil.ToInt32(heightString, -1);
													if (height > -1)
													{
														alteredNode = true;
														if (imageMaxHeight > 0)
														{
															if (height > imageMaxHeight)
																height = imageMaxHeight;
														}
														ub.Height = height;
													}
												}
											}
											else
											{
												//kolla width och height-attributen också
												HtmlAttribute widthAttribute = element.Attributes["width"];
												// Attribute values are applied only when greater
												// than 0 and, unlike style values, are not clamped
												// to the maximum size.
												if (widthAttribute != null)
												{
													width = StringUtil.ToInt(widthAttribute.Value);
												}
												HtmlAttribute heightAttribute = element.Attributes["height"];
												if (heightAttribute != null)
												{
													height = StringUtil.ToInt(heightAttribute.Value);
												}
												if (width > 0)
												{
													ub.Width = width;
													alteredNode = true;
												}
												if (height > 0)
												{
													ub.Height = height;
													alteredNode = true;
												}
											}

											// A changed image gets aspect ratio preservation
											// turned off and its conversion format id reset to 0
											// before src is replaced by the rebuilt URL.
											if (alteredNode)
											{

												changeCount++;
												ub.PreserveAspectRatio = false;
												ub.ConversionFormatId = 0;
												tempSrcattr.Value = ub.ToString();
											}
										}
									}
								}
							}

							// The property is written back from the tree only when at least one
							// img changed, so a property with no changed image keeps its original
							// text exactly.
							if (changeCount > 0)
								customProperty.Value = htmlDoc.HTML;
						}
					}
				}
			}
			catch (Exception ex)
			{
			}
		}
		#endregion

		#region Export eventhander
		/// <summary>
		/// Export event handler to help us making a physical copy of the image from vault to IIS root.
		/// (This only works if physicalpath has been provided.)
		/// </summary>
		/// <param name="sender">EPiServer.DataExporter</param>
		/// <param name="e"></param>
		public void ImageVault_OnExportingPage(object sender, EventArgs e)
		{
			// Mirroring is off unless both the physical and the virtual mirror path are non-blank;
			// if either is missing, export leaves pages as they are.
			if (DataFactory.Instance.MirroringPhysicalPath == null || DataFactory.Instance.MirroringPhysicalPath.Trim().Length == 0)
				return;
			if (DataFactory.Instance.MirroringVirtualPath == null || DataFactory.Instance.MirroringVirtualPath.Trim().Length == 0)
				return;


			DataExporter dataExporter = null;

			// Any exception, including the ApplicationException ParseUrlAndGetImage throws for a
			// missing vault object, ends processing of all remaining pages and properties;
			// rewrites already made stay.
			try
			{
				// Only a DataExporter sender is handled; any other sender leaves dataExporter null
				// and nothing happens.
				if (sender is DataExporter)
					dataExporter = sender as DataExporter;

				if (dataExporter != null && dataExporter.DestinationPages != null)
				{
					for (int i = 0; i < dataExporter.DestinationPages.Count; i++)
					{
						PageData tempPage = dataExporter.DestinationPages[i];
						// The exported copy is what gets edited; the stored page is loaded only to
						// read each property's raw type name, looked up by the same property name.
						PageData fullPage = Global.EPDataFactory.GetPage(tempPage.PageLink, EPiServer.Security.AccessControlList.NoAccess);
						if (tempPage != null)
						{
							for (int ii = 0; ii < tempPage.Property.Count; ii++)
							{
								PropertyData tempPropertyData = tempPage.Property[ii];
								PropertyData fullPagePropertyData = fullPage.Property[tempPropertyData.Name];
								string typename = null;
								RawProperty rawProperty = fullPagePropertyData.ToRawProperty();
								if (rawProperty != null)
								{
									typename = rawProperty.TypeName;
									// The type name is lowercased so the imagestorenet tests below
									// ignore case.
									if (typename != null)
										typename = typename.ToLower();
								}

								bool changed = false;


								// Long strings from non-vault property types have their HTML
								// rewritten, any property whose type name contains imagestorenet
								// is exported with a null value, and a property with no known type
								// name is left as is.
								if (tempPropertyData is PropertyLongString)
								{
									if (typename != null && typename.IndexOf("imagestorenet") == -1)
									{
										string longString = ((PropertyLongString)tempPropertyData).LongString;
										if (longString != null)
										{
											HtmlParser htmlParser = new HtmlDomainTreeParser(false, false);

											// The parser gets the property's Value; the LongString
											// check above only guards against null.
											HtmlDocument htmlDoc = htmlParser.Parse(tempPropertyData.Value as string);
											HtmlNodeCollection imagenodes = htmlDoc.Nodes.FindByName("img");
											if (imagenodes != null)
											{
												for (int ib = 0; ib < imagenodes.Count; ib++)
												{
													HtmlElement tempImageElement = imagenodes[ib] as HtmlElement;
													if (tempImageElement != null)
													{
														HtmlAttribute tempSrcattr = tempImageElement.Attributes["src"];
														if (tempSrcattr != null && tempSrcattr.Value != null)
														{
															UrlBuilder imageUrlBuilder = UrlBuilder.ParseUrl(tempSrcattr.Value);
															if (imageUrlBuilder != null)
															{
																// ParseUrlAndGetImage turns the vault URL into a
																// physical file, converting it first when the URL
																// asks for a size or format.
																FileInfo imageFileInfo = ParseUrlAndGetImage(tempSrcattr.Value);
																if (imageFileInfo != null)
																{
																	imageFileInfo.Refresh();
																	if (imageFileInfo.Exists)
																	{
																		// The mirror name joins the site name with every URL
																		// setting that shapes the output, so each distinct
																		// rendering gets its own file: site Intra, id 42,
																		// format 3 gives a name starting Intra_42_3_, ending
																		// in the source file's extension. Preserved aspect
																		// ratio is written as 0, not preserved as 1; a
																		// missing ICC profile or filename is written as
																		// none.
																		string targetExportImageName = Global.EPConfig.SiteName +
																																	"_" + imageUrlBuilder.Id +
																																	"_" + imageUrlBuilder.ConversionFormatId +
																																	"_" + imageUrlBuilder.Scope +
																																	"_" + imageUrlBuilder.Width +
																																	"_" + imageUrlBuilder.Height +
																																	"_" + (imageUrlBuilder.PreserveAspectRatio ? "0" : "1") +
																																	"_" + imageUrlBuilder.CompressionQuality +
																																	"_" + imageUrlBuilder.Dpi +
																																	"_" + (imageUrlBuilder.ICCProfile == null ? "none" : imageUrlBuilder.ICCProfile) +
																																	"_" + (imageUrlBuilder.Filename == null ? "none" : imageUrlBuilder.Filename) +
																																	imageFileInfo.Extension;
																		
																		DirectoryInfo targetExportDirInfo = new DirectoryInfo(DataFactory.Instance.MirroringPhysicalPath);
																		FileInfo targetExportFile = new FileInfo(targetExportDirInfo.FullName + @"\"+targetExportImageName);
																		
																		// A file already present under that name is reused
																		// rather than copied again, since an equal name
																		// means equal settings.
																		if (!targetExportFile.Exists)
																		{
																			imageFileInfo.CopyTo(targetExportFile.FullName, true);
																		}

																		// A trailing slash is added if absent so the virtual
																		// path and the file name join correctly.
																		string virtualExportPath = DataFactory.Instance.MirroringVirtualPath;
																		if (!virtualExportPath.EndsWith("/"))
																			virtualExportPath += "/";
																		tempSrcattr.Value = virtualExportPath + targetExportFile.Name;
																		changed = true;
																	}
																}
															}
														}
													}
												}

											}

											// Links get the same treatment as images: a vault href
											// is resolved, mirrored under the same naming scheme
											// and pointed at the mirror's virtual path.
											HtmlNodeCollection textnodes = htmlDoc.Nodes.FindByName("a", true);
											if (textnodes != null)
											{
												for (int ii2 = 0; ii2 < textnodes.Count; ii2++)
												{
													HtmlElement tempTextElement = textnodes[ii2] as HtmlElement;
													if (tempTextElement != null)
													{
														HtmlAttribute tempHrefattr = tempTextElement.Attributes["href"];
														if (tempHrefattr != null && tempHrefattr.Value != null)
														{
															UrlBuilder textUrlBuilder = UrlBuilder.ParseUrl(tempHrefattr.Value);
															if (textUrlBuilder != null)
															{
																FileInfo textFileInfo = ParseUrlAndGetImage(tempHrefattr.Value);
																if (textFileInfo != null)
																{
																	textFileInfo.Refresh();
																	if (textFileInfo.Exists)
																	{
																		string targetExportTextName = Global.EPConfig.SiteName +
																																	"_" + textUrlBuilder.Id +
																																	"_" + textUrlBuilder.ConversionFormatId +
																																	"_" + textUrlBuilder.Scope +
																																	"_" + textUrlBuilder.Width +
																																	"_" + textUrlBuilder.Height +
																																	"_" + (textUrlBuilder.PreserveAspectRatio ? "0" : "1") +
																																	"_" + textUrlBuilder.CompressionQuality +
																																	"_" + textUrlBuilder.Dpi +
																																	"_" + (textUrlBuilder.ICCProfile == null ? "none" : textUrlBuilder.ICCProfile) +
																																	"_" + (textUrlBuilder.Filename == null ? "none" : textUrlBuilder.Filename) +
																																	textFileInfo.Extension;

																		DirectoryInfo targetExportDirInfo = new DirectoryInfo(DataFactory.Instance.MirroringPhysicalPath);
																		FileInfo targetExportFile = new FileInfo(targetExportDirInfo.FullName + @"\"+targetExportTextName);
																		
																		if (!targetExportFile.Exists)
																		{
																			textFileInfo.CopyTo(targetExportFile.FullName, true);
																		}

																		string virtualExportPath = DataFactory.Instance.MirroringVirtualPath;
																		if (!virtualExportPath.EndsWith("/"))
																			virtualExportPath += "/";
																		tempHrefattr.Value = virtualExportPath + targetExportFile.Name;
																		changed = true;
																	}
																}
															}
														}
													}
												}

											}

											// changed covers both loops, so the property is only
											// reserialised if at least one src or href was
											// rewritten.
											if (changed)
											{
												tempPropertyData.Value = htmlDoc.HTML;
											}
										}
									}
									else if (typename != null && typename.IndexOf("imagestorenet") > -1)
									{
										tempPropertyData.Value = null;
									}
								}
								else if (typename != null && typename.IndexOf("imagestorenet") > -1)
								{
									tempPropertyData.Value = null;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				string test = ex.Message;
				int test2 = test.Length;
				string test3 = test2.ToString();
				test2 = Int32.Parse(test3);
			}
		}
		#endregion

		#region Wonderful static methods :)

		/// <summary>
		/// Resolves an image reference to a FileInfo. Vault URLs are looked up in the vault,
		/// possibly converted, and located in their storage folder through GetFile, which throws if
		/// the file is absent; any other URL is reduced to its path and mapped under the web root.
		/// A null URL returns null.
		/// </summary>
		private static FileInfo ParseUrlAndGetImage(string url)
		{
			FileInfo imageFileInfo = null;
			if (url == null)
				return null;

			UrlBuilder ub = UrlBuilder.ParseUrl(url);
			
			//image url, let image vault do it's magic
			if (ub != null)
			{
				ImageStoreNET.CMS.Data.User sysUser = ImageStoreNET.Classes.Data.DataFactory.Instance.SystemUser;

				//image exists
				DataObjectBase tempDataObject = null;
				// Only a positive id loads a data object; otherwise tempDataObject stays null and
				// later steps rely on the URL's own filename.
				if (ub.Id > 0)
				{
					DataObject img;
					ImageStoreNET.Classes.Data.DataFactory.Instance.GetDataObject(ub.Id, out img);
					tempDataObject = img;
				}
				int tempConversionFormatId = 0;

				// Temp storage skips the vault lookup and goes straight to the generic handling
				// below. Download-scoped and Image-storage URLs require an existing vault object
				// and take its file name; a missing one throws ApplicationException.
				if (ub.StorageType != ImageStorageTypes.Temp)
				{
					//scope
					if (ub.HasScope(ImageScopes.Download))
					{
						//validate that data object exist
						if (tempDataObject == null || !(tempDataObject is DataObject))
							throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");

						ub.Filename = tempDataObject.Filename;
					}
					else if (ub.StorageType == ImageStorageTypes.Image)
					{

						//validate that data object exist
						if (tempDataObject == null || !(tempDataObject is DataObject))
							throw new ApplicationException("No dataObject with the id " + ub.Id + " was found");

						ub.Filename = tempDataObject.Filename;

						// A positive history id switches to that history entry and its file name,
						// and leaves imageFileInfo unset so the generic path below locates and
						// converts it.
						if (ub.HistoryId > 0)
						{
							tempDataObject = ((DataObject)tempDataObject).History.GetByHistoryId(ub.HistoryId);
							ub.Filename = tempDataObject.Filename;
						}
						else if (tempDataObject.IsImage)
						{
							DataObject img = tempDataObject as DataObject;
							ConversionFormat convFormat = GetRequestedConversionFormat(ub);

							// A size format that asks for nothing different from a GIF original
							// (width and height 0 or equal to the image, no DPI, no ICC profile)
							// is replaced by the original format, so such a GIF is not converted.
							if (!convFormat.IsOriginal && convFormat.ConversionFormatType == ConversionFormatTypes.Size)
							{
								if (convFormat.Width == 0 || convFormat.Width == img.Width)
									if (convFormat.Height == 0 || convFormat.Height == img.Height)
										if (convFormat.DPI == 0 && convFormat.ICCProfile == null && IsImageGif(img))
											convFormat = ConversionFormat.Original;
							}
							
							// With no size, no format id, no list scope and no image scope, an
							// original whose extension is listed in NoneConvertableFileTypes is
							// served from Image storage untouched.
							if (ub.Width == 0 && ub.Height == 0 && ub.ConversionFormatId == 0 && !ub.HasScope(ImageScopes.List)
								&& !ub.HasScope(ImageScopes.ListRegular) && !IsImageScope(ub.Scope) 
								&& DataFactory.Instance.NoneConvertableFileTypes.GetIndex(img.OriginalFileExtension) > -1)
							{
								ub.StorageType = ImageStorageTypes.Image;
							}
							else if (!convFormat.IsOriginal)
							{
								// A format without a positive id is swapped for the matching
								// system format, whose id then names the Cache subfolder GetFile
								// searches: id 7 resolves to ImageFolder\ConversionFormats\7.
								if (convFormat.ConversionFormatId <= 0)
								{
									convFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(convFormat);
								}
								DataObjectWrapper currentObject = new DataObjectWrapper(img, ub.StorageType);
								FileInfo tempFileInfo = ImageUtil.ConvertDataObject(convFormat, currentObject);
								tempConversionFormatId = convFormat.ConversionFormatId;
								
								ub.StorageType = ImageStorageTypes.Cache;
								ub.Filename = tempFileInfo.Name;
							}
							imageFileInfo = GetFile(ub.Filename, ub.StorageType, sysUser, tempConversionFormatId);
						}
					}
				}

				// Reached for Temp, Edited, External and other storages, for history entries and
				// for vault objects that are not images.
				if (imageFileInfo == null)
				{
					if (!ub.Download)
					{
						DataObjectFormatInformation fi = null;
						// Without a vault object the file is located first by the URL's filename,
						// and the format information is built from the id alone.
						if (tempDataObject == null)
						{
							imageFileInfo = GetFile(ub.Filename, ub.StorageType, sysUser, tempConversionFormatId);
							fi = new DataObjectFormatInformation(ub.Id);
						}
						else
						{
							fi = tempDataObject.FormatInfo;
						}
						// Download scope, or an image scope on a non-image file, swaps the file
						// for a type icon from the Extensions folder; download links also get the
						// icon size LinkIconWidth by LinkIconHeight.
						if (ub.HasScope(ImageScopes.Download) || (!fi.IsImage && IsImageScope(ub.Scope)))
						{
							ub.StorageType = ImageStorageTypes.ImageUrl;
							if (ub.HasScope(ImageScopes.Download))
							{
								ub.Width = DataFactory.Instance.LinkIconWidth;
								ub.Height = DataFactory.Instance.LinkIconHeight;
							}

							string fileExt = "";
							// The extension is the text after the last dot: report.pdf gives pdf
							// and the pattern pdf.*, and a name without a dot gives the pattern
							// .*. The first matching icon is used, or unknown.gif when none
							// matches.
							int fileExtPos = ub.Filename.LastIndexOf(".");
							int fileExtPos2 = fileExtPos;
							if (fileExtPos != -1 && fileExtPos2 < ub.Filename.Length)
								fileExt = ub.Filename.Substring(fileExtPos2 + 1);
							string iconFolderPath = GetFolderPath(ImageStorageTypes.ImageUrl, null, 0);
							DirectoryInfo impDirInfo = new DirectoryInfo(iconFolderPath);

							FileInfo[] fis = impDirInfo.GetFiles(fileExt + ".*");
							if (fis.Length > 0)
								ub.Filename = fis[0].Name;
							else
								ub.Filename = "unknown.gif";
						}
					}

					// The file is located again because the storage type and file name may have
					// changed above.
					imageFileInfo = GetFile(ub.Filename, ub.StorageType, sysUser, tempConversionFormatId);

					//converting
					ConversionFormat convFormat = GetRequestedConversionFormat(ub);

					if (!convFormat.IsOriginal)
					{
						// Edited files are converted by ImageUtil with the edited file as input;
						// other storages go through DataFactory.ConvertImage, whose output is read
						// from the system user's Temp folder.
						if (ub.StorageType == ImageStorageTypes.Edited)
						{
							if (convFormat.ConversionFormatId <= 0)
							{
								convFormat = DataFactory.Instance.GetMatchingSystemConversionFormat(convFormat);
							}
							FileInfo fileInfo = ImageUtil.ConvertDataObject(convFormat, new DataObjectWrapper(tempDataObject, ub.StorageType, imageFileInfo));
							tempConversionFormatId = convFormat.ConversionFormatId;
							ub.Filename = fileInfo.Name;
							imageFileInfo = fileInfo;
						}
						else
						{
							string conversionFormatFilename = DataFactory.Instance.ConvertImage(imageFileInfo.Name, convFormat, ub.StorageType, sysUser, ImageScopes.None);
							imageFileInfo = GetFile(conversionFormatFilename, ImageStorageTypes.Temp, sysUser, 0);
						}
					}
				}
			}
			else
			{
				//try regular URL
				try
				{
					Uri url_uri;
					// A URL containing :// is reduced to its absolute path, so a full link to this
					// site maps to the same file as a relative one; the host is ignored.
					if (url.IndexOf(@"://") > -1)
					{
						url_uri = new Uri(url);
						if (url_uri.AbsolutePath != null)
							url = url_uri.AbsolutePath;
					}
					if (url != null && url.IndexOf(@"://") > -1)
					{
						Uri relative_uri = new Uri(url);
						if (relative_uri.AbsolutePath != null)
							url = relative_uri.AbsolutePath;
					}

					// MapPath needs a current HTTP request; any failure here is swallowed and null
					// is returned.
					string imagePath = HttpContext.Current.Server.MapPath(url);
					imageFileInfo = new FileInfo(imagePath);
				}
				catch (Exception ex)
				{
				}
			}
			return imageFileInfo;
		}

		/// <summary>
		/// Builds the format a URL asks for: start from the original or the format named by
		/// ConversionFormatId, merge in thumbnail formats for navigation scopes, then merge a
		/// temporary format built from the URL's own size, DPI, ratio and sharpening. It also
		/// writes to ub: Layout scope clamps the size and small scopes add the Size format type.
		/// </summary>
		private static ConversionFormat GetRequestedConversionFormat(UrlBuilder ub)
		{
			ConversionFormat convFormat = ConversionFormat.Original;
			//Check conversionformatId
			if (ub.ConversionFormatId > 0)
			{
				//hämta konverteringsformat
				convFormat = DataFactory.Instance.AllConversionFormats.GetConversionFormatByConversionFormatId(ub.ConversionFormatId);
			}			
			
			//kolla scope-grejjer
			if (ub.HasScope(ImageScopes.ListNav))
				convFormat = convFormat.Merge(DataFactory.Instance.IconThumbnailFormat);
			if (ub.HasScope(ImageScopes.PreviewNav))
				convFormat = convFormat.Merge(DataFactory.Instance.SmallThumbnailFormat);
			if (ub.HasScope(ImageScopes.ZoomNav))
				convFormat = convFormat.Merge(DataFactory.Instance.BigThumbnailFormat);

			if (ub.HasScope(ImageScopes.Layout))
			{
				int maxWidth = DataFactory.Instance.MaxImageWidth;
				int maxHeight = DataFactory.Instance.MaxImageHeight;
				
				// An unset dimension takes the maximum, an unset maximum keeps the dimension,
				// otherwise the smaller wins: width 0 with max 600 gives 600, 800 with max 600
				// gives 600, and 400 with max 0 stays 400.
				ub.Width = ub.Width == 0 ? maxWidth : maxWidth==0 ? ub.Width : Math.Min(ub.Width, maxWidth);
				ub.Height = ub.Height == 0 ? maxHeight : maxHeight == 0 ? ub.Height : Math.Min(ub.Height, maxHeight);
			}
			
			// Any of the icon, list, preview-regular or zoom-regular scopes forces the Size type
			// into the URL's format type.
			if ((ub.Scope & (ImageScopes.Icon | ImageScopes.List | ImageScopes.PreviewRegular | ImageScopes.ZoomRegular)) > ImageScopes.None)
			{
				//vi ä i nån liten safe så vi vill konvertera
				ub.ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes(ub.ConversionFormatType, ConversionFormatTypes.Size);
			}

			//skapa ett temporärt conversion format från ub
			ConversionFormat temporyConvFormat = new ConversionFormat(0, null, ub.ConversionFormatType, ub.Height, ub.Width, ub.Dpi, ub.PreserveAspectRatio, ub.UnsharpMask, true);
			temporyConvFormat.Download = ub.Download;
			
			//merge:a convFormat med ub-baserade
			//OBS - nu kommer ub-baserade konverteringsinformationen bestämma!!!
			convFormat = convFormat.Merge(temporyConvFormat);
			return convFormat;
		}
		
		private static bool IsImageScope(ImageScopes scope)
		{
			// True when the scope contains every flag of at least one listed scope, each tested
			// through ContainsScope with the listed scope first.
			return	ContainsScope(ImageScopes.Zoom, scope) ||
							ContainsScope(ImageScopes.ZoomNav, scope) ||
							ContainsScope(ImageScopes.Preview, scope) ||
							ContainsScope(ImageScopes.PreviewNav, scope) ||
							ContainsScope(ImageScopes.Layout, scope) ||
							ContainsScope(ImageScopes.Crop, scope) ||
							ContainsScope(ImageScopes.ListNav, scope) ||
							ContainsScope(ImageScopes.Icon, scope) ||
							ContainsScope(ImageScopes.Download, scope);
		}

		private static bool ContainsScope(ImageScopes scope1, ImageScopes scope2)
		{
			// True when every flag of scope1 is also set in scope2: scope1 A|B against scope2
			// A|B|C gives true, against A alone gives false.
			bool contains = (scope1 & scope2) == scope1;
			return contains;
		}


		//kolla om bilden är en gif
		private static bool IsImageGif(DataObject image)
		{
			// Non-images and missing extensions count as not GIF; the stored extension is
			// lowercased and compared to gif without a dot, so GIF matches but .gif would not.
			if (!image.IsImage)
				return false;

			if (image.OriginalFileExtension == null || image.OriginalFileExtension.Length == 0)
				return false;

			return image.OriginalFileExtension.ToLower().Equals("gif");
		}

		/// <summary>
		/// Creates a fileinfo, and check that the filename is within its path
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="type"></param>
		/// <param name="user"></param>
		/// <param name="storageID"></param>
		/// <returns></returns>
		private static FileInfo GetFile(string filename, ImageStorageTypes type, User user, int storageID)
		{
			FileInfo info;
			// A filename that already names an existing file, absolute or relative to the current
			// directory, is used as is after checking it lies in the storage folder; otherwise it
			// is taken as a name inside that folder. Either way the file must exist or an
			// ArgumentException is thrown.
			if (File.Exists(filename))
			{
				ValidatePath(GetFolderPath(type, user, storageID), filename);
				info = new FileInfo(filename);
			}
			else
			{
				string folderPath = GetFolderPath(type, user, storageID);
				ValidatePath(folderPath, folderPath + @"\" + filename);
				info = new FileInfo(folderPath + @"\" + filename);
			}

			if (!info.Exists)
				throw new ArgumentException("File " + info.FullName + " does not exist");

			return info;
		}
		
		//validate filename
		private static void ValidatePath(string parentPath, string fileName)
		{
			DirectoryInfo dirInfo = new DirectoryInfo(parentPath);
			FileInfo fileInfo = new FileInfo(fileName);

			// Both directories are resolved to full paths, lowercased and stripped of trailing
			// separators: with parent C:\Vault, C:\Vault\a\b.jpg and C:\Vault\x.jpg pass, while
			// C:\VaultOld\x.jpg fails because a separator is appended before StartsWith, and
			// C:\Vault\..\x.jpg fails after resolution.
			string parentDir = dirInfo.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToLower();
			string fileDir = fileInfo.DirectoryName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToLower();

			if (!(fileDir.Equals(parentDir) || fileDir.StartsWith(parentDir + Path.DirectorySeparatorChar)))
			{
				throw new ApplicationException("Security exception! File " + fileInfo.FullName + " is not in the " + dirInfo.FullName + " folder");
			}
		}
		
		//hämta sökvägar som använd av classen
		private static string GetFolderPath(ImageStorageTypes type, User user, int id)
		{
			// Cache and Shopping get a subfolder named by id, Temp a subfolder named by user, and
			// ImageUrl the Extensions folder under the image folder; an unlisted type throws
			// NotSupportedException. Temp needs a non-null user, since user.Name is read.
			switch (type)
			{
				case ImageStorageTypes.Image:
					return DataFactory.Instance.ImageFolder.FullName;
				case ImageStorageTypes.Cache:
					return DataFactory.Instance.ImageFolder.FullName + @"\ConversionFormats\" + id;
				case ImageStorageTypes.Edited:
					return DataFactory.Instance.EditedImageFolder.FullName;
				case ImageStorageTypes.External:
					return DataFactory.Instance.ExternalImageFolder.FullName;
				case ImageStorageTypes.Temp:
					return DataFactory.Instance.TempImageFolder.FullName + @"\" + user.Name;
				case ImageStorageTypes.Shopping:
					return DataFactory.Instance.ShoppingOrderFolder.FullName + @"\" + id;
				case ImageStorageTypes.ImageUrl:
					return DataFactory.Instance.ImageFolder.FullName + @"\Extensions";
				default:
					throw new NotSupportedException("ImageStorageType " + type + " is not supported");
			}

		}
		#endregion
	}
}
