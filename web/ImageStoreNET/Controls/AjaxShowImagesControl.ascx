<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.AjaxShowImagesControl" %>
<div id="<%= ClientID %>"></div>
