<%@ WebService Language="C#" Class="ImageConverterService.ImageConverterService" %>
