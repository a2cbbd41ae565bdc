<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.CurrentVersionControl" %>
