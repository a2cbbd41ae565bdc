<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.Admin.AlbumAdministration" MasterPageFile="~/ImageStoreNET/MasterPages/IVAdminPropertiesMaster.Master" %>
<%@ Register TagPrefix="iv" TagName="AjaxAlbumTree" Src="~/ImageStoreNET/Controls/AjaxAlbumTreeControl.ascx" %>
<%@ Register TagPrefix="iv" TagName="AjaxAlbumAdmin" Src="~/ImageStoreNET/Controls/AjaxAlbumAdminControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<table width="100%">
		<tr>
			<td valign="top" width="250">
				<iv:AjaxAlbumTree ID="albumTreeControl" runat="server" AdminMode="true" />
				<asp:PlaceHolder ID="plhTreeWorkingMessage" runat="server"><%= Translate("/ImageStoreEPi/AlbumsAdmin/TreeWorking") %></asp:PlaceHolder>
			</td>
			<td valign="top">
				<iv:AjaxAlbumAdmin ID="albumAdminControl" runat="server" />
			</td>
		</tr>
	</table>
</asp:Content>
