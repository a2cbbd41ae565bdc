<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.RightsAndSettings" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h2><iv:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/SecurityAdmin/Heading" /></h2>
	<asp:Panel ID="SecurityPanel" runat="server">
		<p><asp:Label ID="la_albumTitle" runat="server" />: <asp:Label ID="la_albumName" runat="server" /></p>
		<table>
			<tr>
				<td>&nbsp;</td>
				<td><iv:Translate ID="Translate7" runat="server" Text="/ImageStoreEPi/SecurityAdmin/NameCol" /></td>
				<td><iv:Translate ID="Translate8" runat="server" /></td>
				<td><iv:Translate ID="Translate9" runat="server" /></td>
				<td><iv:Translate ID="Translate10" runat="server" /></td>
				<td><iv:Translate ID="Translate11" runat="server" /></td>
				<td><iv:Translate ID="Translate12" runat="server" Text="/ImageStoreEPi/SecurityAdmin/SecurityAdministerCol" /></td>
				<td>&nbsp;</td>
			</tr>
			<asp:Label ID="lblSecuritySettings" runat="server" />
		</table>
		<p>
			<iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/SecurityAdmin/GroupsCol" />
			<asp:DropDownList ID="dlstGroups" runat="server" />
			<asp:Button ID="btnAddGroupButton" runat="server" />
		</p>
		<p>
			<iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/SecurityAdmin/UsersCol" />
			<asp:DropDownList ID="dlstUsers" runat="server" />
			<asp:Button ID="btnAddUserButton" runat="server" />
		</p>
		<p><iv:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/SecurityAdmin/SaveInfo" /></p>
		<p>
			<asp:Button ID="btnSaveButton" runat="server" />
			<asp:Button ID="btnSaveRecursiveButton" runat="server" />
		</p>
		<p><iv:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/SecurityAdmin/RecursiveInfo" /></p>
		<p>
			<asp:Button ID="btnAddRecursiveButton" runat="server" />
			<asp:Button ID="btnRemoveRecursiveButton" runat="server" />
		</p>
		<p><iv:Translate ID="Translate6" runat="server" Text="/ImageStoreEPi/SecurityAdmin/SelectUsersOrGroupsInfo" /></p>
	</asp:Panel>
</form>
</body>
</html>
