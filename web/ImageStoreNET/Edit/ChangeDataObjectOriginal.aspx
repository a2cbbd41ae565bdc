<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ChangeDataObjectOriginal" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="lblCurrentObject" runat="server" />
	<asp:Label ID="lblHistory" runat="server" />
	<asp:Label ID="lblWarningText" runat="server" />
</form>
</body>
</html>
