/*
 * Declares the lookup of a job Guid by method, type and assembly, and of that job's next run time.
 */
using System;

namespace ImageStoreNET.CMS.EPiServerInterfaces {

    public interface IScheduledJob {
        Guid GetJobId(string method, string typeName, string assemblyName);
        DateTime NextExecution(Guid ID);
    }
}
