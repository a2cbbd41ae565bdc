<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.FinishOrder" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h2><asp:Label ID="FinishOrderHeadlineLabel" runat="server" /></h2>
	<table id="tblValidationError" runat="server" visible="false">
		<tr><td><asp:Label ID="txtValidationError" runat="server" /></td></tr>
	</table>
	<asp:Label ID="FinishLabel" runat="server">
		<table>
			<tr><td><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/Order") %></td><td><asp:Label ID="IdTextLabel" runat="server" /></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/Created") %></td><td><asp:Label ID="CreateDateTextLabel" runat="server" /></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/NumberOfFiles") %></td><td><asp:Label ID="NumOfFilesTextLabel" runat="server" /></td></tr>
		</table>
		<asp:Label ID="SendCDLabel" runat="server">
			<p><asp:CheckBox ID="SendCDCheckBox" runat="server" /> <%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/SendCD") %></p>
			<p><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/DeliveryAddress") %><br /><asp:TextBox ID="DeliveryAdressTextBox" runat="server" TextMode="MultiLine" /></p>
		</asp:Label>
	</asp:Label>
	<asp:Label ID="OkMessageLabel" runat="server" Visible="false"><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/FinishOrder/OkMessage") %></asp:Label>
	<p>
		<asp:Button ID="btnFinish" runat="server" />
		<asp:Button ID="btnBack" runat="server" />
		<asp:Button ID="btnShowOrder" runat="server" />
	</p>
</form>
</body>
</html>
