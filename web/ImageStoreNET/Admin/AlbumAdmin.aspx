<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AlbumAdmin" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<table id="tblTabs" runat="server">
		<tr><td><asp:Panel ID="pnlTabs" runat="server" /></td></tr>
	</table>
	<iframe name="IS_AlbumAdminView" src="<%= IFrameSource %>" width="100%" height="600" frameborder="0"></iframe>
</body>
</html>
