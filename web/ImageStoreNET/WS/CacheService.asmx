<%@ WebService Language="C#" Class="ImageStoreNET.WS.CacheService" %>
