using System;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// This class provides custom event args for the different installation steps.
	/// </summary>
	public class InstallationStepEventArgs : EventArgs
	{
		/// <summary>
		/// Until these are set, the step reads as unsuccessful, with no title or message.
		/// </summary>
		public string Title = null;
		public bool Success = false;
		public string Message = null;

		public InstallationStepEventArgs()
		{}
		
		public InstallationStepEventArgs(string title, bool success, string message)
		{
			Title = title;
			Success = success;
			Message = message;
		}
	}
}
