// Stand-in for EPiServer CMS 4.6/5 (not the real product): scheduled jobs kept in memory, and a runner that
// calls the jobs that are due by reflection on their assembly, type and method names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EPiServer.PlugIn;

namespace EPiServer.DataAbstraction
{
	public enum ScheduledIntervalType
	{
		Undefined = 0,
		None = 0,
		Seconds = 1,
		Minutes = 2,
		Hours = 3,
		Days = 4,
		Weeks = 5
	}

	/// <summary>
	/// A method the scheduler calls: TypeName.MethodName in AssemblyName (static, or on a new instance), every
	/// IntervalLength IntervalType from NextExecution on. The store holds the jobs that were saved; a class with
	/// [ScheduledPlugIn] that no saved job calls gets a new, disabled job for its static Execute from Load, unless the
	/// settings switch it on.
	/// </summary>
	[Serializable]
	public class ScheduledJob
	{
		private static readonly object _lock = new object();
		private static readonly Dictionary<Guid, ScheduledJob> _store = new Dictionary<Guid, ScheduledJob>();

		private Guid _id = Guid.Empty;
		private string _name;
		private string _typeName;
		private string _methodName;
		private string _assemblyName;
		private bool _isStaticMethod = true;
		private bool _isEnabled;
		private int _intervalLength;
		private ScheduledIntervalType _intervalType;
		private DateTime _nextExecution = DateTime.MinValue;
		private DateTime _lastExecution = DateTime.MinValue;
		private bool _lastExecutionFailed;
		private string _lastExecutionMessage;

		public Guid ID
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}

		public string MethodName
		{
			get { return _methodName; }
			set { _methodName = value; }
		}

		public string AssemblyName
		{
			get { return _assemblyName; }
			set { _assemblyName = value; }
		}

		public bool IsStaticMethod
		{
			get { return _isStaticMethod; }
			set { _isStaticMethod = value; }
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { _isEnabled = value; }
		}

		public int IntervalLength
		{
			get { return _intervalLength; }
			set { _intervalLength = value; }
		}

		public ScheduledIntervalType IntervalType
		{
			get { return _intervalType; }
			set { _intervalType = value; }
		}

		public DateTime NextExecution
		{
			get { return _nextExecution; }
			set { _nextExecution = value; }
		}

		public DateTime LastExecution
		{
			get { return _lastExecution; }
		}

		public bool LastExecutionFailed
		{
			get { return _lastExecutionFailed; }
		}

		public string LastExecutionMessage
		{
			get { return _lastExecutionMessage; }
		}

		public void Save()
		{
			lock (_lock)
			{
				if (_id == Guid.Empty)
				{
					_id = Guid.NewGuid();
				}
				_store[_id] = (ScheduledJob)MemberwiseClone();
			}
		}

		public void Delete()
		{
			Remove(_id);
		}

		internal static void Remove(Guid id)
		{
			lock (_lock)
			{
				_store.Remove(id);
			}
		}

		public static ScheduledJobCollection List()
		{
			ScheduledJobCollection jobs = new ScheduledJobCollection();
			lock (_lock)
			{
				foreach (ScheduledJob job in _store.Values)
				{
					jobs.Add((ScheduledJob)job.MemberwiseClone());
				}
			}
			return jobs;
		}

		public static ScheduledJob Load(Guid id)
		{
			lock (_lock)
			{
				ScheduledJob job;
				return _store.TryGetValue(id, out job) ? (ScheduledJob)job.MemberwiseClone() : null;
			}
		}

		/// <summary>
		/// The saved job that calls that method; else, for the static Execute of a [ScheduledPlugIn] class, a new
		/// job for it (not saved, disabled); else null.
		/// </summary>
		public static ScheduledJob Load(string methodName, string typeName, string assemblyName)
		{
			foreach (ScheduledJob job in List())
			{
				if (job._methodName == methodName && job._typeName == typeName && String.Compare(job._assemblyName, assemblyName, true) == 0)
				{
					return job;
				}
			}
			if (methodName != "Execute")
			{
				return null;
			}
			foreach (PlugInDescriptor plugIn in PlugInLocator.Search(typeof(ScheduledPlugInAttribute)))
			{
				Type type = plugIn.PlugInType;
				if (type.FullName == typeName && String.Compare(type.Assembly.GetName().Name, assemblyName, true) == 0)
				{
					ScheduledJob plugInJob = new ScheduledJob();
					plugInJob._name = plugIn.Attribute.DisplayName ?? type.Name;
					plugInJob._typeName = typeName;
					plugInJob._assemblyName = type.Assembly.GetName().Name;
					plugInJob._methodName = methodName;
					return plugInJob;
				}
			}
			return null;
		}

		/// <summary>
		/// Switches on the scheduled plug-ins that the settings name (EPsScheduledPlugIn.<type name>: the interval,
		/// e.g. "1 Days"), as an administrator does in admin mode: each is first due now.
		/// </summary>
		internal static void EnablePlugInsOfSettings()
		{
			foreach (PlugInDescriptor plugIn in PlugInLocator.Search(typeof(ScheduledPlugInAttribute)))
			{
				string interval = ApplicationConfiguration.Setting("EPsScheduledPlugIn." + plugIn.PlugInType.FullName, null);
				if (interval == null)
				{
					continue;
				}
				string[] parts = interval.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				ScheduledJob job = Load("Execute", plugIn.PlugInType.FullName, plugIn.PlugInType.Assembly.GetName().Name);
				job._intervalLength = Int32.Parse(parts[0]);
				job._intervalType = (ScheduledIntervalType)Enum.Parse(typeof(ScheduledIntervalType), parts[1], true);
				job._isEnabled = true;
				job._nextExecution = DateTime.Now;
				job.Save();
			}
		}

		/// <summary>
		/// Runs the job now; the method's return value (if a string) becomes LastExecutionMessage.
		/// </summary>
		public string ExecuteNow()
		{
			try
			{
				Assembly assembly = Assembly.Load(_assemblyName);
				Type type = assembly.GetType(_typeName, true);
				BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | (_isStaticMethod ? BindingFlags.Static : BindingFlags.Instance);
				MethodInfo method = type.GetMethod(_methodName, flags, null, Type.EmptyTypes, null);
				if (method == null)
				{
					throw new MissingMethodException(_typeName, _methodName);
				}
				object target = _isStaticMethod ? null : Activator.CreateInstance(type, true);
				object result = method.Invoke(target, null);
				_lastExecutionMessage = result as string;
				_lastExecutionFailed = false;
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				_lastExecutionMessage = inner.Message;
				_lastExecutionFailed = true;
			}
			_lastExecution = DateTime.Now;
			if (_id != Guid.Empty)
			{
				lock (_lock)
				{
					ScheduledJob stored;
					if (_store.TryGetValue(_id, out stored))
					{
						stored._lastExecution = _lastExecution;
						stored._lastExecutionFailed = _lastExecutionFailed;
						stored._lastExecutionMessage = _lastExecutionMessage;
					}
				}
			}
			return _lastExecutionMessage;
		}

		/// <summary>
		/// Runs every enabled job whose NextExecution has come and moves its NextExecution past now by its
		/// interval (a job without interval runs once). Returns the number of jobs run.
		/// </summary>
		public static int ExecuteDueJobs()
		{
			DateTime now = DateTime.Now;
			int run = 0;
			foreach (ScheduledJob job in List())
			{
				if (!job._isEnabled || job._nextExecution == DateTime.MinValue || job._nextExecution > now)
				{
					continue;
				}
				DateTime next = job._nextExecution;
				while (next <= now && job._intervalLength > 0 && job._intervalType != ScheduledIntervalType.None)
				{
					next = Add(next, job._intervalType, job._intervalLength);
				}
				job._nextExecution = next;
				if (next <= now)
				{
					job._isEnabled = false;
				}
				job.Save();
				job.ExecuteNow();
				run++;
			}
			return run;
		}

		private static DateTime Add(DateTime time, ScheduledIntervalType type, int length)
		{
			switch (type)
			{
				case ScheduledIntervalType.Seconds:
					return time.AddSeconds(length);
				case ScheduledIntervalType.Minutes:
					return time.AddMinutes(length);
				case ScheduledIntervalType.Hours:
					return time.AddHours(length);
				case ScheduledIntervalType.Days:
					return time.AddDays(length);
				default:
					return time.AddDays(7 * length);
			}
		}
	}

	[Serializable]
	public class ScheduledJobCollection : CollectionBase
	{
		public ScheduledJob this[int index]
		{
			get { return (ScheduledJob)List[index]; }
		}

		public int Add(ScheduledJob job)
		{
			return List.Add(job);
		}
	}
}

namespace EPiServer.Scheduler
{
	/// <summary>
	/// The parts of a date an interval can be counted in.
	/// </summary>
	public enum ScheduledDatePartEnum
	{
		Second,
		Minute,
		Hour,
		Day,
		Week,
		Month,
		Year
	}
}

namespace EPiServer.DataAccess
{
	/// <summary>
	/// How a page is saved (DataFactory.Save).
	/// </summary>
	[Flags]
	public enum SaveAction
	{
		None = 0,
		Save = 1,
		CheckIn = 2,
		Publish = 4,
		ForceNewVersion = 128
	}

	/// <summary>
	/// The store of the scheduled jobs.
	/// </summary>
	public class SchedulerDB
	{
		public void Remove(Guid id)
		{
			EPiServer.DataAbstraction.ScheduledJob.Remove(id);
		}
	}
}
