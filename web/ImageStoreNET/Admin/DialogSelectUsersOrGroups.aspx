<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.DialogSelectUsersOrGroups" %>
<html>
<head><title><%= EPiTranslate("Heading") %></title></head>
<body>
<form id="form1" runat="server">
	<table>
		<tr>
			<td><%= EPiTranslate("Type") %></td>
			<td>
				<select name="sidType">
					<option value="all"<%= SIDType == "all" ? " selected" : "" %>><%= EPiTranslate("TypeAll") %></option>
					<option value="users"<%= SIDType == "users" ? " selected" : "" %>><%= EPiTranslate("TypeUsers") %></option>
					<option value="groups"<%= SIDType == "groups" || (SIDType.Length == 0 && SelectGroups) ? " selected" : "" %>><%= EPiTranslate("TypeGroups") %></option>
				</select>
			</td>
		</tr>
		<tr><td><%= EPiTranslate("Username") %></td><td><input type="text" name="username" value="<%= Server.HtmlEncode(Username) %>" /></td></tr>
		<tr><td><%= EPiTranslate("Firstname") %></td><td><input type="text" name="firstname" value="<%= Server.HtmlEncode(Firstname) %>" /></td></tr>
		<tr><td><%= EPiTranslate("Lastname") %></td><td><input type="text" name="lastname" value="<%= Server.HtmlEncode(Lastname) %>" /></td></tr>
		<tr><td><%= EPiTranslate("Email") %></td><td><input type="text" name="email" value="<%= Server.HtmlEncode(Email) %>" /></td></tr>
		<tr><td><%= EPiTranslate("Company") %></td><td><input type="text" name="company" value="<%= Server.HtmlEncode(Company) %>" /></td></tr>
	</table>
	<input type="hidden" name="sortBy" value="<%= SortBy %>" />
	<input type="hidden" name="revertSorting" value="<%= RevertSorting ? "1" : "0" %>" />
	<input type="submit" value="<%= EPiTranslate("Search") %>" />
	<asp:Panel ID="pnlResultStepTop" runat="server" />
	<asp:Panel ID="pnlSearchResultComponents" runat="server" Visible="false">
		<asp:Panel ID="pnlSearchResults" runat="server" Visible="false">
			<table>
				<asp:Repeater ID="rptSearchResults" runat="server">
					<ItemTemplate>
						<tr>
							<td><input type="checkbox" name="selectedSid" value="<%# Server.HtmlEncode(((ImageStoreNET.CMS.Data.User)Container.DataItem).Name) %>" /></td>
							<td><%# Server.HtmlEncode(((ImageStoreNET.CMS.Data.User)Container.DataItem).Name) %></td>
						</tr>
					</ItemTemplate>
				</asp:Repeater>
			</table>
		</asp:Panel>
	</asp:Panel>
	<asp:Panel ID="pnlNoHits" runat="server" Visible="false"><%= EPiTranslate("NoHits") %></asp:Panel>
	<a id="btnSelect" runat="server" visible="false" href="#"><%= EPiTranslate("Select") %></a>
</form>
</body>
</html>
