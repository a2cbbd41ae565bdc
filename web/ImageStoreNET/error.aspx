<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.error" %>
<html>
<head><title>ImageVault</title></head>
<body>
	<h2>An error has occurred</h2>
	<p>The request could not be completed. Please try again, or contact the administrator of the site if the error remains.</p>
</body>
</html>
