/*
 * Defines a SOAP client that calls a single Test operation on a remote site's web service, taking
 * the target URL and credentials from a RemoteSite.
 */
namespace ImageStoreNET.Admin
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using EPiServer.WebServices;

    [WebServiceBinding(Name="CacheServiceSoap", Namespace="http://schemas.episerver.com/WebServices/v4/"), DesignerCategory("code")]
    public class TestClient : SoapHttpClientProtocol
    {
        public TestClient(RemoteSite site, string ServicePath)
        {
            if (site != null)
            {

                // Url is a plain string join of the site URL and ServicePath, so one of them has
                // to supply the separating slash; a null site leaves Url and Credentials unset.
                this.Url = site.Url + ServicePath;
                this.PreAuthenticate = true;
                // The RemoteSite itself serves as the credentials object, and PreAuthenticate
                // sends them with the first request.
                this.Credentials = site;
            }
        }

        [SoapDocumentMethod("http://schemas.episerver.com/WebServices/v4/Test")]
        public string Test()
        {
            object[] results = this.Invoke("Test", new object[0]);
            // Returns the first value of the SOAP response, or null if that value is not a string.
            return (results[0] as string);
        }
    }
}
