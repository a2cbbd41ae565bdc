// Stand-in for the Silverlight runtime (not the real product): the running application and its host. On the desktop
// there is no page that loaded the application, so the host's Source is the site's URL, set by the program.
using System;
using System.Windows.Interop;

namespace System.Windows
{
	public class Application
	{
		private static readonly Application _current = new Application();
		private readonly SilverlightHost _host = new SilverlightHost();

		public static Application Current
		{
			get { return _current; }
		}

		public SilverlightHost Host
		{
			get { return _host; }
		}
	}
}
