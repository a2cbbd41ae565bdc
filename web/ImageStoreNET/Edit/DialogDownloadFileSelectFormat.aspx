<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.DialogDownloadFileSelectFormat" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Panel ID="pnlContent" runat="server"><asp:Label ID="lblICCProfile" runat="server" /></asp:Panel>
</form>
</body>
</html>
