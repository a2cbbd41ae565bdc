<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Util.AlbumBrowserTreeNodeProducer" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:PlaceHolder ID="plhNodeProducer" runat="server" />
</form>
</body>
</html>
