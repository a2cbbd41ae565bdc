<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.SelectLinkProperties" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="plhImages" runat="server" />
	<asp:PlaceHolder ID="plhImageProperties" runat="server" />
</form>
</body>
</html>
