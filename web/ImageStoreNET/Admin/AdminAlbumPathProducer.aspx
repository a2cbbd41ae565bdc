<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AdminAlbumPathProducer" %>
<html>
<head><title>ImageVault</title></head>
<body>
<% if (!String.IsNullOrEmpty(ScriptCallbackFunction)) { %>
<script type="text/javascript">
	parent.<%= ScriptCallbackFunction %>('<%= SelectedAlbumPath %>');
</script>
<% } %>
</body>
</html>
