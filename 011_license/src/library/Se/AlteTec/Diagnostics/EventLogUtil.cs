using System;
using System.Diagnostics;

namespace Se.AlteTec.Diagnostics
{
	/// <summary>
	/// Writes entries to the Application event log under a source, creating the source when needed.
	/// </summary>
	public class EventLogUtil : IDisposable
	{
		EventLog _eventLog;

		public EventLogUtil(string source)
		{
			if (!EventLog.SourceExists(source))
				EventLog.CreateEventSource(source, "Application");
			_eventLog = new EventLog("Application", ".", source);
		}

		public void WriteEntry(string message, EventLogEntryType type)
		{
			_eventLog.WriteEntry(message, type);
		}

		public void Dispose()
		{
			_eventLog.Dispose();
		}
	}
}
