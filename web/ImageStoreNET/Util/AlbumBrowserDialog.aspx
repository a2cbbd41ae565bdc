<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.EditBaseForm" %>
<%@ Register TagPrefix="IV" TagName="ExtendedAlbumTreeControl" Src="~/ImageStoreNET/Controls/ExtendedAlbumTreeControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<IV:ExtendedAlbumTreeControl ID="albumTree" runat="server" ShowRegularAlbums="true" TreeNodeProducer="AlbumBrowserTreeNodeProducer.aspx" />
</form>
</body>
</html>
