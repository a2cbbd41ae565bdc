<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.AjaxAdminPropertiesControl" %>
