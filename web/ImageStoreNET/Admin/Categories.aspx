<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.Categories" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h2><iv:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/CategoriesAdmin/Heading" /></h2>
	<p><asp:Button ID="btnNew" runat="server" /></p>
	<table>
		<tr>
			<td valign="top">
				<table>
					<tr><td><b><iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/CategoriesAdmin/NameCol" /></b></td></tr>
					<asp:PlaceHolder ID="plhCategories" runat="server" />
				</table>
			</td>
			<td valign="top">
				<asp:Panel ID="pnlNewEdit" runat="server">
					<h3><asp:Label ID="lblNewEditTitle" runat="server" /></h3>
					<table>
						<tr id="tblValidationError" runat="server"><td><asp:Label ID="txtValidationError" runat="server" /></td></tr>
						<tr><td id="Td1" runat="server"><iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/CategoriesAdmin/NameCol" /> <asp:TextBox ID="txtCategory" runat="server" /></td></tr>
						<tr><td>
							<asp:Button ID="btnAdd" runat="server" />
							<asp:Button ID="btnUpdate" runat="server" />
							<asp:Button ID="btnDelete" runat="server" />
							<asp:Button ID="btnCancel" runat="server" />
						</td></tr>
						<tr><td id="cellCategoryUsage" runat="server"></td></tr>
					</table>
				</asp:Panel>
			</td>
		</tr>
	</table>
</form>
</body>
</html>
