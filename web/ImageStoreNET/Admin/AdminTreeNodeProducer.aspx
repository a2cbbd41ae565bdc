<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AdminTreeNodeProducer" %>
<html>
<head><title>ImageVault</title></head>
<body>
<asp:PlaceHolder ID="plhNodeProducer" runat="server">
<% if (!String.IsNullOrEmpty(ScriptCallbackFunction)) { %>
<script type="text/javascript">
	var albums = [];
<% foreach (ImageStoreNET.Classes.Data.Album album in RequestedAlbum.ChildAlbums) { %>
	albums.push({ id: <%= album.Id %>, name: '<%= HttpUtility.JavaScriptStringEncode(album.TranslatedName) %>', haveChildren: <%= album.HaveChildren ? "true" : "false" %> });
<% } %>
	parent.<%= ScriptCallbackFunction %>('<%= HttpUtility.JavaScriptStringEncode(RequestingNode) %>', albums);
</script>
<% } %>
</asp:PlaceHolder>
</body>
</html>
