<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.Filler" %>
<html>
<head><title>ImageVault</title></head>
<body>
</body>
</html>
