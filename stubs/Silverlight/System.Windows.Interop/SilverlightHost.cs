// Stand-in for the Silverlight runtime (not the real product): the host of the application, whose Source is the URL of
// the site the application talks to.
using System;

namespace System.Windows.Interop
{
	public class SilverlightHost
	{
		private Uri _source;

		/// <summary>
		/// The URL the application was loaded from; in Silverlight the browser sets it, here the program does.
		/// </summary>
		public Uri Source
		{
			get { return _source; }
			set { _source = value; }
		}
	}
}
