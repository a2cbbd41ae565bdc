<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.PrimaryNav" %>
