<%@ WebService Language="C#" Class="ImageStoreNET.WS.UploadService" %>
