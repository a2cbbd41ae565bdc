/*
 * Provides a base for admin-only AJAX services, through a protected method that derived services
 * call to reject a request by throwing AccessDeniedException. A request passes only when the
 * current user is in the configured admin groups. When a referer is sent and parses, it must also
 * be one of three admin pages on the request's own host. The role check runs first, so an
 * unauthorized caller is logged and rejected before the referer is looked at.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Services;
using ImageStoreNET.Classes.Data;
using System.Web;
using log4net;

namespace ImageStoreNET.WS.Ajax
{
	[WebService(Namespace="http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
	public class AjaxAdminBaseService: AjaxBaseService
	{

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(AjaxAdminBaseService));

		#region ValidateAuthenticationAndRequest() - Ensures that the request is valid
		/// <summary>
		/// Ensures that the method has been invoked by an administrator and has been sent from
		/// one of the administration pages.
		/// </summary>
		protected void ValidateAuthenticationAndRequest()
		{
			if (!DataFactory.Instance.ISecurity.IsCurrentUserInRole(DataFactory.Instance.AdminGroups))
			{
				// The empty catch keeps a failure while reading the user name or roles from
				// stopping the access-denied exception below.
				if (_log.IsWarnEnabled)
				{
					try
					{
						string uname = DataFactory.Instance.CurrentUser.Name;
						StringBuilder builder = new StringBuilder();
						var roles = DataFactory.Instance.ISecurity.GetUserRoles(uname);
						foreach(CMS.Data.User r in roles)
							builder.Append(r.Name + ", ");

						_log.Warn("Unauthorized call to AjaxAdminService: CurrentUser.Name = " + uname + ", user roles: " + builder);
					}
					catch (Exception) {}
				}
				throw new ImageStoreNET.Classes.Handlers.AccessDeniedException("Only administrators have access to this information");
			}

			if (HttpContext.Current != null)
			{
				HttpRequest request = HttpContext.Current.Request;
				if (request != null && request.ServerVariables != null )
				{
					// With no referer header, or one that does not parse as a URI, the page and
					// host checks are skipped and the method returns normally.
					string url = request.ServerVariables["HTTP_REFERER"];
					if( url != null)
					{
						Uri uri;
						if( Uri.TryCreate( url, UriKind.RelativeOrAbsolute, out uri) && uri.AbsolutePath != null)
						{
							string absPath = uri.AbsolutePath.ToLower();
							// The path is lowercased first, so a referer of
							// /ImageStoreNET/Admin/Properties.aspx on the same host passes this
							// check and the page list below; the host comparison ignores case.
							if (absPath.IndexOf("imagestorenet/admin/") == -1 || !string.Equals(uri.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase))
								throw new ImageStoreNET.Classes.Handlers.AccessDeniedException("This service can not be called outside of ImageVault");

							if( !absPath.EndsWith("imagestorenet/admin/albumadministration.aspx") && !absPath.EndsWith("imagestorenet/admin/properties.aspx") && !absPath.EndsWith("imagestorenet/admin/systemconfiguration.aspx"))
								throw new ImageStoreNET.Classes.Handlers.AccessDeniedException("This service can not be called outside of ImageVault");
						}
					}
				}
			}
		}
		#endregion
	}
}
