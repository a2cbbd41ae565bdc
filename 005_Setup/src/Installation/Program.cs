/*
 * Application entry point. It stops with an error box when ConfigurationFactory.Current is null,
 * and otherwise runs the installation wizard form. Exceptions raised on the UI thread are written
 * to standard error and shown in a message box.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Installation.Configuration;

namespace Installation
{
	public class Program
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on its UI thread.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			// Registered before Application.Run so that it covers exceptions from the form's event
			// handlers.
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

			if (ConfigurationFactory.Current == null)
			{
				MessageBox.Show("The installation configuration " + ConfigurationFactory.ConfigurationPath + " is missing.",
					"Installation", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Application.Run(new InstallationForm());
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Console.Error.WriteLine(e.Exception.ToString());
			MessageBox.Show(e.Exception.Message, "Installation", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
