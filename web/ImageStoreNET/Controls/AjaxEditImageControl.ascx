<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.AjaxEditImageControl" %>
