using System.Threading;
using EPiServer;
using EPiServer.PlugIn;


namespace ImageStoreNET.Classes.Util {
    /// <summary>
    /// Base class for background jobs that run their work on a low priority thread.
    /// </summary>
    public abstract class SchedulerBaseJob {
        /// <summary>
        /// Public and mutable. Changing it renames every job.
        /// </summary>
        public static string SCHEDULER_JOB_NAME_PREFIX = "ImageVault_";

        protected abstract void ExecuteThread();
        
        /// <summary>
        /// Name of the task to display in EPiServer admin mode
        /// </summary>
        public string Name {
            get { return SCHEDULER_JOB_NAME_PREFIX + this.GetType().Name; }
        }
        public SchedulerBaseJob (){

        }

        public Thread Execute() {
            // A background thread does not keep the process alive. An exception escaping
            // ExecuteThread ends the process.
            Thread thread = new Thread(new ThreadStart(ExecuteThread));
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;
            thread.Start();
            return thread;
        }

        public void ExecuteNow(){
            // Runs on the caller's thread and blocks until done.
            ExecuteThread();
        }
    }
}
