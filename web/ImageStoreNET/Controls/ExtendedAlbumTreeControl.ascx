<%@ Control Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Controls.ExtendedAlbumTreeControl" %>
