<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.SubNav" %>
