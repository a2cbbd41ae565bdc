<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.AlbumFrameset" %>
<html>
<head><title>ImageVault</title></head>
<frameset rows="40,*">
	<frame name="IS_AlbumAdminTop" src="AlbumTopForm.aspx?AlbumAdminMode=<%= AlbumAdminMode %>" scrolling="no" frameborder="0" />
	<frameset cols="250,*">
		<frame name="IS_AlbumAdminMenu" src="AlbumTreeForm.aspx?AlbumAdminMode=<%= AlbumAdminMode %>" frameborder="0" />
		<frame name="IS_AlbumAdminMain" src="<%= MainSource %>?AlbumAdminMode=<%= AlbumAdminMode %>" frameborder="0" />
	</frameset>
</frameset>
</html>
