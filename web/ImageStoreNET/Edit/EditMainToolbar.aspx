<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.EditMainToolbar" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Panel ID="pnlTools" runat="server" />
</form>
</body>
</html>
