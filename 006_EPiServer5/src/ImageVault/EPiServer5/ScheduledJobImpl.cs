/*
 * Wraps EPiServer's ScheduledJob: it finds a job's ID by method, type and assembly name, returning
 * Guid.Empty when none is found, and reads a job's next execution time by ID.
 */
using System;
using EPiServer.DataAbstraction;
using ImageStoreNET.CMS.EPiServerInterfaces;

namespace ImageVault.EPiServer5
{
	public class ScheduledJobImpl : IScheduledJob
	{
		#region IScheduledJob Members

		public Guid GetJobId(string method, string typeName, string assemblyName)
		{
			ScheduledJob job = ScheduledJob.Load( method, typeName, assemblyName );
			if( null != job )
			{
				return job.ID;
			}
			return System.Guid.Empty;
		}

		public DateTime NextExecution(Guid ID)
		{
			ScheduledJob job = ScheduledJob.Load( ID );
			return job.NextExecution;
		}

		#endregion
	}
}
