<%@ WebService Language="C#" Class="ImageStoreNET.WS.ExternDataService" %>
