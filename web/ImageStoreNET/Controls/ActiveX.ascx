<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.ActiveX" %>
