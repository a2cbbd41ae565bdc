<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.FileUpload" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Panel ID="pnlLoadUploadAlbum" runat="server" />
</form>
</body>
</html>
