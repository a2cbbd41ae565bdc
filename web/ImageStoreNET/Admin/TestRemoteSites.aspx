<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.Admin.TestRemoteSites" %>
<html>
<head><title>ImageVault remote sites</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="OutuptLabel" runat="server" />
</form>
</body>
</html>
