<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Controls.ImageMapProperties1" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
