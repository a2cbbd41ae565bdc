<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.OrderList" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head>
<title>ImageVault</title>
<script type="text/javascript">
	var selectedOrder = 0;
	function selectOrder(row, orderId) {
		selectedOrder = orderId;
	}
	function orderView() {
		if (selectedOrder > 0) {
			location = 'ShowOrder.aspx?orderId=' + selectedOrder;
		}
	}
	function contextMenuOnObject(row, orderId) {
		selectOrder(row, orderId);
		return false;
	}
	function orderDelete() {
		if (selectedOrder > 0 && confirm('<%= HttpUtility.JavaScriptStringEncode(DeleteOrderConfirmMessage) %>')) {
			location = 'OrderList.aspx?deleteOrder=' + selectedOrder;
		}
	}
</script>
</head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="ReloadLabel" runat="server" />
	<h2><asp:Label ID="OrderHeadlineLabel" runat="server" /></h2>
	<table>
		<tr>
			<td><b><iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderId" /></b></td>
			<td><b><iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/EditImageStore/Shopping/OrderList/Created" /></b></td>
			<td><b><iv:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/EditImageStore/Shopping/OrderList/NumberOfFiles" /></b></td>
			<td><b><iv:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/EditImageStore/Shopping/OrderList/Status" /></b></td>
			<td><b><asp:Label ID="TranslateAdressLabel" runat="server"><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/DeliveryAddress") %></asp:Label></b></td>
		</tr>
		<asp:Label ID="OrderLabel" runat="server" />
	</table>
	<p><asp:Button ID="btnAdd" runat="server" /> <input type="button" value="<%= Translate("/ImageStoreEPi/EditImageStore/Toolbar/OrderDelete") %>" onclick="orderDelete()" /></p>
	<asp:Label ID="AdminLabel" runat="server" Visible="false">
		<h2><asp:Label ID="AdminOrderHeadlineLabel" runat="server" /></h2>
		<table>
			<tr>
				<td><b><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/OrderId") %></b></td>
				<td><b><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/Created") %></b></td>
				<td><b><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/NumberOfFiles") %></b></td>
				<td><b><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/Status") %></b></td>
				<td><b><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/ZipStatus/Heading") %></b></td>
				<td><b><asp:Label ID="TranslateAdminAdressLabel" runat="server"><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/OrderList/DeliveryAddress") %></asp:Label></b></td>
			</tr>
			<asp:Label ID="AdminOrderLabel" runat="server" />
		</table>
	</asp:Label>
</form>
</body>
</html>
