using System;

namespace Se.AlteTec.Event
{
	/// <summary>
	/// Carries a message to a MessageEventHandler.
	/// </summary>
	public class MessageEventArgs : EventArgs
	{
		public string Message = null;

		public MessageEventArgs(string message)
		{
			Message = message;
		}
	}
}
