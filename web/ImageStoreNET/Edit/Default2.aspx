<%@ Page Language="C#" Inherits="ImageStoreNET.Edit.Default2" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
