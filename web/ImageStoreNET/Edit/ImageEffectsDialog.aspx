<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ImageEffectsDialog" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
