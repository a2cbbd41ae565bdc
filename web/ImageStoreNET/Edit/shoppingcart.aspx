<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ShoppingCart" %>
<html>
<head>
<title>ImageVault</title>
<script type="text/javascript">
	function redirect(url) {
		parent.location = 'EditMainFrameset.aspx?showpage=' + escape(url);
	}
	function removeOrderRow() {
		var select = document.forms[0].selectOrderRows;
		if (select && select.selectedIndex > -1) {
			location = 'shoppingcart.aspx?removeOrderRow=' + select.options[select.selectedIndex].value;
		}
	}
	function closeShoppingCart() {
		if (parent.showShoppingCart) {
			parent.showShoppingCart(false);
		}
	}
</script>
</head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="HeadLineLabel" runat="server" />
	<asp:Label ID="EmptyLabel" runat="server" Visible="false"><%= Translate("/ImageStoreEPi/EditImageStore/Shopping/ShoppingCart/EmptyOrder") %></asp:Label>
	<asp:Label ID="ActiveOrderLabel" runat="server">
		<asp:Label ID="NumOfFilesHeadLineLabel" runat="server" /> <asp:Label ID="NumOfFilesLabel" runat="server" />
		<asp:Label ID="SelectListLabel" runat="server" />
		<asp:Label ID="RemoveLinkLabel" runat="server" />
		<asp:Label ID="ShowLinkLabel" runat="server" />
		<asp:Label ID="RegisterLinkLabel" runat="server" />
		<asp:Label ID="CloseLinkLabel" runat="server" />
	</asp:Label>
</form>
</body>
</html>
