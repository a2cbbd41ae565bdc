<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AlbumTopForm" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<h1><iv:Translate ID="Translate1" runat="server" /></h1>
</body>
</html>
