using System;


namespace ImageStoreNET.WS {
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name="CacheClientSoap", Namespace="http://schemas.episerver.com/WebServices/v4/")]
  public class CacheClient : System.Web.Services.Protocols.SoapHttpClientProtocol
  {
    public string RemoteSiteName { get; set; }

    public CacheClient(string siteUrl, string siteName, string username, string password)
    {
      RemoteSiteName = siteName;
      this.Url = siteUrl + "/ImageStoreNET/WS/AuthenticationService/AuthenticationService.asmx";
      this.PreAuthenticate = true;
      this.Credentials = new System.Net.NetworkCredential(username, password);
    }

    private System.Threading.SendOrPostCallback RemoveOperationCompleted;

    public event RemoveCompletedEventHandler RemoveCompleted;

    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.episerver.com/WebServices/v4/Remove", RequestNamespace="http://schemas.episerver.com/WebServices/v4/", ResponseNamespace="http://schemas.episerver.com/WebServices/v4/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public void Remove(System.Guid raiserId, int type, int id, string data)
    {
      this.Invoke("Remove", new object[] {
              raiserId,
              type,
              id,
              data});
    }

    public System.IAsyncResult BeginRemove(System.Guid raiserId, int type, int id, string data, System.AsyncCallback callback, object asyncState)
    {
      return this.BeginInvoke("Remove", new object[] {
              raiserId,
              type,
              id,
              data}, callback, asyncState);
    }

    public void EndRemove(System.IAsyncResult asyncResult)
    {
      this.EndInvoke(asyncResult);
    }

    public void RemoveAsync(System.Guid raiserId, int type, int id, string data)
    {
      this.RemoveAsync(raiserId, type, id, data, null);
    }

    public void RemoveAsync(System.Guid raiserId, int type, int id, string data, object userState)
    {
      if ((this.RemoveOperationCompleted == null))
      {
        this.RemoveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveOperationCompleted);
      }
      this.InvokeAsync("Remove", new object[] {
              raiserId,
              type,
              id,
              data}, this.RemoveOperationCompleted, userState);
    }

    private void OnRemoveOperationCompleted(object arg)
    {
      if ((this.RemoveCompleted != null))
      {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.RemoveCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }

    public new void CancelAsync(object userState)
    {
      base.CancelAsync(userState);
    }
  }
}
