using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.WS
{
	/// <summary>
	/// This web service should be used in the event of the caches not being able to communicate via filesystem or network.
	/// <para>
	/// Examples of scenarios where it is needed are: <para />
	/// 1) When the caches run on different machines. <para />
	/// 2) When machines have more than one IP-address associated. <para />
	/// 3) Whenever network- or filesystem access is prohibited for some other reason. <para />
	/// </para>
	/// </summary>
	[WebService(Namespace = "http://schemas.episerver.com/WebServices/v4/")]
	public class CacheService : WebService
	{
		private IContainer Components = null;

		public CacheService()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Components != null)
			{
				Components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Web Service methods

		private void InitializeComponent()
		{
		}

		[WebMethod]
		public void Remove(int type, int id)
		{
			// Only a request whose sender address the configuration accepts as a remote sender
			// updates the cache. Any other call returns with no effect and no error.
			if (AuthenticateRequest())
				DataFactory.Instance.UpdateCache((CachUpdateTypes)type, id);
		}
		#endregion

		private bool AuthenticateRequest()
		{
			// Outside an HTTP request there is no sender address to check, so the call is refused.
			if (HttpContext.Current == null)
				return false;
			else 
				return DataFactory.Instance.IConfig.VerifyRemoteSender(HttpContext.Current.Request.UserHostAddress);
		}
	}
}
