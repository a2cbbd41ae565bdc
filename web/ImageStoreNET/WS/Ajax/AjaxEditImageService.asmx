<%@ WebService Language="C#" Class="ImageStoreNET.WS.Ajax.AjaxEditImageService" %>
