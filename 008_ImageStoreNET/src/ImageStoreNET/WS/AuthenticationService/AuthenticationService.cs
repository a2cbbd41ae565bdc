/*
 * Exposes two SOAP methods: one lets a caller that presents this node's database GUID push a cache
 * update into the shared data factory, and the other answers with a fixed string. Remove logs what
 * it receives, compares GUIDs before touching the cache, then logs again once done.
 */
#region

using System;
using System.Web.Services;
using ImageStoreNET.Classes.Data;
using log4net;

#endregion

namespace ImageStoreNET.WS.AuthenticationService
{
    [WebService(Namespace = "http://schemas.episerver.com/WebServices/v4/")]
    public class AuthenticationService : WebService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AuthenticationService));

        public AuthenticationService()
        {
            //CODEGEN: This call is required by the ASP.NET Web Services Designer
            InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        #endregion

        /// <summary>
        /// The type argument arrives as a plain int and is cast to the cache-update enum, then
        /// passed on with id and data unchanged.
        /// </summary>
        [WebMethod]
        public void Remove( Guid raiserId, int type, int id, string data )
        {
            if ( Log.IsDebugEnabled )
            {
                Log.DebugFormat( "Method called with raiser id {0}, type {1} and id {2}, data: {3}", raiserId, type, id , data);
            }

            // A caller with a different database GUID only produces an error log, and the cache is
            // left as it was.
            if ( raiserId != DataFactory.Instance.DatabaseGuid )
            {
                Log.ErrorFormat( "Sender {0} and receiver {1} do not share the same ImageVault database.", raiserId, DataFactory.Instance.DatabaseGuid );
                return;
            }

            DataFactory.Instance.UpdateCache( ( CachUpdateTypes )type, id, data );

            if ( Log.IsDebugEnabled )
            {
                Log.Debug( "Cache cleared." );
            }
        }

        /// <summary>
        /// Returns the constant "ok" without touching the data factory or the log.
        /// </summary>
        [WebMethod]
        public string Test()
        {
            return "ok";
        }
    }
}
