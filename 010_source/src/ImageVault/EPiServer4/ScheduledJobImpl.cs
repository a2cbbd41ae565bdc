/*
 * Adapts EPiServer's scheduled job store to the IScheduledJob interface.
 */
using System;
using EPiServer.DataAbstraction;

namespace ImageVault.EPiServer4
{
	/// <summary>
	/// Summary description for ScheduledJobImpl.
	/// 
	/// Creating Scheduled Items
	/// http://www.episerver.com/DevelopmentZone/langid-1033/DevWebDetailPage_6553.aspx
	/// http://world.episerver.com/Documentation/Items/Developers-Guide/EPiServer-CMS-600/Features/Automating-tasks-using-Scheduled-Jobs/Automating-tasks-using-Scheduled-Jobs/
	/// </summary>
	public class ScheduledJobImpl : ImageStoreNET.CMS.EPiServerInterfaces.IScheduledJob
	{
		#region IScheduledJob Members

        public Guid GetJobId(string method, string typeName, string assemblyName)
		{
			// Looks the job up by the method, type and assembly that run it. When no job is
			// registered, Guid.Empty is returned instead of an ID.
			EPiServer.DataAbstraction.ScheduledJob sc = EPiServer.DataAbstraction.ScheduledJob.Load(method, typeName, assemblyName);
			if (null != sc) 
			{
				return (Guid)sc.ID;
			}
            return Guid.Empty;
		}

		public DateTime NextExecution(Guid ID) 
		{
			// Loads the job by ID on each call and returns the time EPiServer has scheduled for
			// its next run.
			EPiServer.DataAbstraction.ScheduledJob sc = EPiServer.DataAbstraction.ScheduledJob.Load(ID);
			return sc.NextExecution;
		}

		#endregion
	}
}
