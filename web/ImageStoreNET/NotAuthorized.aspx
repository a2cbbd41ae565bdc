<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.NotAuthorized" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<p><iv:Translate ID="Translate2" runat="server" /></p>
</body>
</html>
