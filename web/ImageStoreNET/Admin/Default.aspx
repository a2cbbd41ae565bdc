<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.Default" %>
<html>
<head><title>ImageVault</title></head>
<frameset rows="*">
	<frame name="IS_AdminMain" src="<%= AdminMainSource %>" frameborder="0" />
</frameset>
</html>
