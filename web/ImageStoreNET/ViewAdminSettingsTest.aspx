<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Test" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<p><%= MceSettings %></p>
</body>
</html>
