using System;
using System.Web;

namespace ImageStoreNET.Classes
{
    public class IIS5XWildCardExtensionFix : IHttpModule
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IIS5XWildCardExtensionFix()
        {
        }

        #region IHttpModule Members

        public void Dispose()
        {
        }

        /// <summary>
        /// Init. Hook into BeginRequest handler.
        /// </summary>
        /// <param name="context"></param>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(OnBeginRequest);
        }

        #endregion

        /// <summary>
        /// The actual rewriting is done on EVERY request - it's probably possible
        /// to determine the Web Service requests as early as in AuthenticateRequest 
        /// but for more variable Web URLs (ie. different posssible Web Service paths) we
        /// need to rewrite in Begin Request.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBeginRequest(object sender, EventArgs e)
        {
            HttpApplication app = sender as HttpApplication;
            HttpContext Context = app.Context;

            string url = Context.Request.Path;
            // The match ignores case, so ".ASMX/" is found too. Since this runs on every request,
            // it is a single ordinal search.
            int index = url.IndexOf(".asmx/", StringComparison.OrdinalIgnoreCase);
            // index + 5 keeps ".asmx" in the path and passes the rest on as path info, with the
            // query string kept. For example, "/svc/Service.asmx/GetItem" becomes
            // "/svc/Service.asmx" plus "/GetItem".
            if (index >= 0)
                Context.RewritePath(url.Substring(0, index + 5),
                                    url.Substring(index + 5), Context.Request.QueryString.ToString());
        }
    }
}
