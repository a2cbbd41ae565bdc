<%@ Control Language="C#" Inherits="ImageStoreNET.Controls.ScriptIncludeControl" %>
