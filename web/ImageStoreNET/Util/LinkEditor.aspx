<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Util_.LinkEditor" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
