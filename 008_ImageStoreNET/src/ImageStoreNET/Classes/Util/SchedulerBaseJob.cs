using System.Threading;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Util
{
	/// <summary>
	/// All scheduled jobs should inherit from this base class 
	/// and implement the abstract method "ExecuteThread".
	/// 
	/// It's very important that all jobs inheriting from this 
	/// base class HAVE a unique name!!
	/// 
	/// Job name is defined using the class name.
	/// </summary>
	public abstract class SchedulerBaseJob
	{
		public static string SCHEDULER_JOB_NAME_PREFIX = "ImageVault_";

		/// <summary>
		/// New thread for the job
		/// </summary>
		/// <returns></returns>
		public Thread Execute()
		{
			// The thread runs in the background at lowest priority, so it does not keep the
			// process alive. The caller gets it back to join or inspect.
			Thread oThread = new Thread(new ThreadStart(ExecuteThread));
			oThread.Priority = ThreadPriority.Lowest;
			oThread.IsBackground = true;
			oThread.Start();
			return oThread;
		}

		/// <summary>
		/// Executes the job at the same thread 
		/// </summary>
		public void ExecuteNow()
		{
			ExecuteThread();
		}

		/// <summary>
		/// Returns the name of the job
		/// </summary>
		public string Name
		{
			get
			{
				// Built from the runtime class name without its namespace, so two job classes with
				// the same name get the same job name.
				return SCHEDULER_JOB_NAME_PREFIX + this.GetType().Name;
			}
		}

		protected abstract void ExecuteThread();
	}
}
