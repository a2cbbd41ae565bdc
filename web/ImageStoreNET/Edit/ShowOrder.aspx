<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ShowOrder" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="lblOrderInfo" runat="server" />
	<asp:Label ID="OrderLabel" runat="server" />
	<p>
		<asp:Button ID="resumeButton" runat="server" OnClick="ResumeOrderButtonClick" />
		<asp:Button ID="deleteButton" runat="server" OnClick="DeleteOrderButtonClick" />
	</p>
</form>
</body>
</html>
