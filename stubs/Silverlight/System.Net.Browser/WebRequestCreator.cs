// Stand-in for the Silverlight runtime (not the real product): System.Net.Browser's WebRequestCreator. Silverlight's client
// HTTP stack is the desktop's own HttpWebRequest here.
using System;
using System.Net;

namespace System.Net.Browser
{
	public static class WebRequestCreator
	{
		private static readonly IWebRequestCreate _clientHttp = new ClientHttpWebRequestCreator();

		/// <summary>
		/// Creates the requests of the client HTTP stack. It is registered for "http://" by its callers, so it makes the
		/// HttpWebRequest itself and does not go back through WebRequest.Create.
		/// </summary>
		public static IWebRequestCreate ClientHttp
		{
			get { return _clientHttp; }
		}

		private class ClientHttpWebRequestCreator : IWebRequestCreate
		{
			public WebRequest Create(Uri uri)
			{
				return WebRequest.CreateHttp(uri);
			}
		}
	}
}
