<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.AdvancedSearchControl" %>
