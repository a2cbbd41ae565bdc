using System.CodeDom.Compiler;

namespace ImageStoreNET.WS
{
    [GeneratedCode("wsdl", "2.0.50727.42")]
    public delegate void RemoveCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
}
