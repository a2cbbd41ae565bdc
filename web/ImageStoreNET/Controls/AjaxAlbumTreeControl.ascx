<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.AjaxAlbumTreeControl" %>
<div id="<%= ClientID %>"></div>
