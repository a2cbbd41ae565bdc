<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.IvLauncher" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<p>ImageVault <%= Domain %></p>
</body>
</html>
