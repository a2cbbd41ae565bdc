<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.EditMainFrameset" %>
<html>
<head><title>ImageVault</title></head>
<frameset rows="<%= ToolBarHeight %>,*" border="0">
	<frame name="IS_Toolbar" src="EditMainToolbar.aspx?<%= Request.QueryString %>" scrolling="no" />
	<frame name="IS_Main" src="<%= MainFrameContent %>" />
</frameset>
</html>
