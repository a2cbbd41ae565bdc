<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AlbumTreeForm" %>
<%@ Register TagPrefix="sa" Namespace="Se.AlteTec.Web.UI" Assembly="Se.AlteTec" %>
<%@ Register TagPrefix="iv" TagName="ExtendedAlbumTree" Src="~/ImageStoreNET/Controls/ExtendedAlbumTreeControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<div id="treeToolbarButtons">
		<sa:ToolbarButton ID="tb_newFolder" runat="server" />
		<sa:ToolbarButton ID="tb_delete" runat="server" />
		<sa:ToolbarButton ID="tb_cutAlbum" runat="server" />
		<sa:ToolbarButton ID="tb_pasteAlbum" runat="server" />
		<sa:ToolbarButton ID="tb_refresh" runat="server" />
	</div>
	<iv:ExtendedAlbumTree ID="extendedAdminTree" runat="server" />
</form>
</body>
</html>
