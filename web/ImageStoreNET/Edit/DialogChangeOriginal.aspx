<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.DialogChangeOriginal" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="lblReloadScript" runat="server" />
	<table>
		<tr><td id="cellOldImage" runat="server"></td><td id="cellNewImage" runat="server"></td></tr>
		<tr><td id="cellOldInfo" runat="server"></td><td id="cellNewInfo" runat="server"></td></tr>
		<tr><td id="imagesFormatCell" runat="server" colspan="2"></td></tr>
		<tr id="rowConfirmChange" runat="server"><td colspan="2"></td></tr>
		<tr id="rowErrorInvalidChangeFormat" runat="server"><td colspan="2"></td></tr>
	</table>
</form>
</body>
</html>
