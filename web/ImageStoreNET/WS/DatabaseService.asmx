<%@ WebService Language="C#" Class="ImageStoreNET.WS.DatabaseService" %>
