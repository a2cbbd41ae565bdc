<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.Top" %>
<%@ Register TagPrefix="IV" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<IV:Translate ID="Translate1" runat="server" />
</form>
</body>
</html>
