using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ImageStoreNET.WS {
    [GeneratedCode("wsdl", "2.0.50727.42")]
    public delegate void RemoveCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
}
