/*
 * Scheduled job that emails album owners and admins a list of images whose archive date is exactly
 * the album's notice period away from today. It walks the albums returned by the root album's
 * index enumerator. Albums without ArchivedAfter metadata or with a negative
 * NotifyDaysBeforeArchive are skipped. For the rest, it keeps the non-archived images whose own
 * ArchivedAfter date matches and sends one mail to each resolved recipient. Message text and HTML
 * list templates come from translations in each recipient's language, with their placeholder
 * tokens replaced. Any exception stops the run and is reported in the returned status string.
 */
using System;
using EPiServer.PlugIn;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Scheduler
{
	[ScheduledPlugIn(DisplayName = "ImageVault_ArchiverNotificationJob", Description = "Send notifications when files are archived in ImageVault",
		LanguagePath="/ImageStoreEPi/Scheduler/ImageVault_ArchiverNotificationJob")]
	public class ArchiverNotificationJob
	{
		public ArchiverNotificationJob()
		{

		}

		/// <summary>
		/// Entry point called by the scheduler; returns the status text for the run.
		/// </summary>
		public static string Main()
		{
			return Execute();
		}

		public static string Execute()
		{
			string result = "ArchiverNotificationJob finished OK.";

			try
			{
				// Today's date at midnight, so the day differences below ignore the time of day.
				DateTime current = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				string rootUrl = DataFactory.Instance.IConfig.HostUrl() +
					DataFactory.Instance.IConfig.RootDir();

				// A null enumerator means there is nothing to check, and the job reports success.
				System.Collections.IDictionaryEnumerator enumarator = DataFactory.Instance.RootAlbum.GetIndexEnumerator();
				//for each top album
				if (enumarator != null)
				{
					while (enumarator.MoveNext())
					{
						Album album = enumarator.Value as Album;
						MetaData metaData = album.MetaData.GetMetaDataByMetaDataType(MetaDataTypes.ArchivedAfter);
						// A notice period of 0 is accepted and matches images whose archive date
						// is today.
						if ((metaData != null) && album.NotifyDaysBeforeArchive >= 0)
						{
							//only use images that will be archived
							DataObjectList images = DataFactory.Instance.GetImages(
								album.Id, 
								ArchiveSearchOptions.NotArchived,
								null,
								null,
								SearchConditions.Or,
								null,
								null,
								false,
								true,
								string.Empty, 
								DataFactory.Instance.SystemUser, 
								true);

							// Collects only images whose archive date lies exactly
							// NotifyDaysBeforeArchive days ahead.
							DataObjectList objList = new DataObjectList();
							foreach (DataObject obj in images)
							{
								metaData = obj.MetaData.GetMetaDataByMetaDataType(MetaDataTypes.ArchivedAfter);
								if ((metaData != null) && (metaData.DateValue != null) && !metaData.DateValue.IsNull)
								{
									DateTime dt = new DateTime(
										metaData.DateValue.DateTime.Year,
										metaData.DateValue.DateTime.Month,
										metaData.DateValue.DateTime.Day);

									// Both dates are at midnight, so Days is a whole-day count;
									// e.g. today the 10th, archive date the 17th and a notice
									// period of 7 give 7, so the image is listed. Past dates give
									// negative values and never match.
									TimeSpan span = dt.Subtract(current);

									if (span.Days == album.NotifyDaysBeforeArchive)
									{
										objList.Add(obj);
									}
								}
							}

							if (objList.Count > 0)
							{
								//one mail per user and album, get administrator of album
								UserList albumAdmins = new UserList();
								// Owners and admins go into the same list; group entries among
								// them are expanded below.
								DataFactory.Instance.GetAlbumIdentities(album, albumAdmins, (int)IdentityType.Owner);
								DataFactory.Instance.GetAlbumIdentities(album, albumAdmins, (int)IdentityType.Admin);
								
								//Get all user of all admins
								UserList users = new UserList();
								foreach (User admin in albumAdmins)
								{
									// Identities that are not users are treated as groups and
									// replaced by the users returned for their name.
									if (admin.IsUser)
										users.Add(admin);
									else
									{
										foreach (User roleUser in DataFactory.Instance.ISecurity.GetUserRoles(admin.Name))
											users.Add(roleUser);
									}
								}

								albumAdmins = users;

								foreach (User user in albumAdmins)
								{
									// Each recipient gets texts translated into their own
									// language, falling back to the English defaults given here.
									string lang = user.Language;
									string defaultNotificationSubject = "Images for archiving";
									string defaultNotificationMessage = "The following images will be archived in $NotifyDaysBeforeArchive$ days<br>$NotificationList$<br>/ImageVault<br>";


									string defaultNotificationListHeader = "<table>";
									string defaultNotificationListItemTemplate = "<tr><td><a href=\"$ImageVaultImageHref$\"><img src=\"$ImageSource$\">$ImageTitle$</a></td></tr>";
									string defaultNotificationListFooter = "</table>";


									string notificationSubject = TranslateClass.Translate("/ImageStoreEPi/Scheduler/ArchiverNotificationJob/NotificationSubject", defaultNotificationSubject, lang); 
									string notificationMessage = TranslateClass.Translate("/ImageStoreEPi/Scheduler/ArchiverNotificationJob/NotificationMessage", defaultNotificationMessage, lang); 
									
									string notificationList = "";
									string notificationListHeader = TranslateClass.Translate("/ImageStoreEPi/Scheduler/ArchiverNotificationJob/NotificationList/Header", defaultNotificationListHeader, lang); ; 
									string notificationListItemTemplate = TranslateClass.Translate("/ImageStoreEPi/Scheduler/ArchiverNotificationJob/NotificationList/ItemTemplate", defaultNotificationListItemTemplate, lang); 
									string notificationListFooter = TranslateClass.Translate("/ImageStoreEPi/Scheduler/ArchiverNotificationJob/NotificationList/Footer", defaultNotificationListFooter, lang); 

									//for each images
									foreach (DataObject img in objList)
									{
										string curItem = notificationListItemTemplate;
										// Absolute link to the image page, built from the host URL
										// plus the root directory.
										string href = rootUrl + "ImageStoreNET/Edit/showImage.aspx" + "?id=" + img.Id + "&ApplicationMode=24";
										string title = img.MetaData.GetMetaDataByMetaDataId(1).Value; ;
										string src = ImageStoreNET.Classes.Util.UrlFactory.GetSmallThumbnailUrl(img.Id);

										curItem = curItem.Replace("$ImageVaultImageHref$", href);
										curItem = curItem.Replace("$ImageTitle$", title);
										curItem = curItem.Replace("$ImageSource$", src);

										// Filled item templates are concatenated and then wrapped
										// in the header and footer.
										notificationList += curItem;          
									}

									notificationList = notificationListHeader + notificationList + notificationListFooter;

									// The notice period and the built list replace their tokens in
									// the message body.
									notificationMessage = notificationMessage.Replace("$NotifyDaysBeforeArchive$", album.NotifyDaysBeforeArchive + "");
									notificationMessage = notificationMessage.Replace("$NotificationList$", notificationList);
									DataFactory.Instance.SendMail(user, notificationSubject, notificationMessage);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is returned; mails already sent for earlier albums
				// stay sent.
				result = "Error executing job: " + ex.Message;
			}

			return result;
		}
	}
}
