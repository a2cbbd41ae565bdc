<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.OriginalFrameSet" %>
<html>
<head><title>ImageVault</title></head>
<frameset rows="*">
	<frame name="IS_Original" src="ChangeOriginal.aspx?imageId=<%= ImageID %>&amp;ApplicationMode=<%= OriginalApplicationMode %>" />
</frameset>
</html>
