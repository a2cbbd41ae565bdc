using System;
using System.Threading;

namespace Se.AlteTec.Threading
{
	/// <summary>
	/// Runs a method on a thread of its own. The method reports through SendMessage and looks at CancellationPending;
	/// MessageSent and Completed are raised on the worker's thread.
	/// </summary>
	public class BackgroundWorker
	{
		private BackgroundWorkerMethod _method;
		private Thread _thread = null;
		private bool _cancellationPending = false;

		public event BackgroundWorkerMessageEventHandler MessageSent;
		public event EventHandler Completed;

		public BackgroundWorker(BackgroundWorkerMethod method)
		{
			_method = method;
		}

		public bool CancellationPending
		{
			get { return _cancellationPending; }
		}

		public bool IsBusy
		{
			get { return _thread != null && _thread.IsAlive; }
		}

		public void Start()
		{
			_cancellationPending = false;
			_thread = new Thread(new ThreadStart(Run));
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Cancel()
		{
			_cancellationPending = true;
		}

		/// <summary>
		/// Sends a copy of the message, as the sender goes on changing its own.
		/// </summary>
		public void SendMessage(BackgroundWorkerMessage message)
		{
			if (MessageSent != null)
			{
				MessageSent(this, message.Clone());
			}
		}

		private void Run()
		{
			try
			{
				_method(this);
			}
			catch (Exception ex)
			{
				BackgroundWorkerMessage msg = new BackgroundWorkerMessage();
				msg.Title = "Error";
				msg.Message = ex.Message + "\n\n" + ex.StackTrace;
				msg.MessageType = MessageTypes.Error;
				msg.Success = false;
				SendMessage(msg);
			}
			finally
			{
				if (Completed != null)
				{
					Completed(this, EventArgs.Empty);
				}
			}
		}
	}
}
