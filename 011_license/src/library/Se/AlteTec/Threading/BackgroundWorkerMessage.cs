using System;

namespace Se.AlteTec.Threading
{
	public enum MessageTypes
	{
		Information,
		Ok,
		Error
	}

	/// <summary>
	/// A message of a BackgroundWorker's work: the title of the part, how it went and a text.
	/// </summary>
	public class BackgroundWorkerMessage
	{
		public string Title = null;
		public string Message = null;
		public MessageTypes MessageType = MessageTypes.Information;
		public bool Success = true;

		public BackgroundWorkerMessage Clone()
		{
			return (BackgroundWorkerMessage)MemberwiseClone();
		}
	}

	public delegate void BackgroundWorkerMessageEventHandler(object sender, BackgroundWorkerMessage message);

	public delegate void BackgroundWorkerMethod(BackgroundWorker worker);
}
