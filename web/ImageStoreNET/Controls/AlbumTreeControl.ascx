<%@ Control Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Controls.AlbumTreeControl" %>
<%@ Register TagPrefix="AT" Namespace="Se.AlteTec.Web.UI" Assembly="Se.AlteTec" %>
<asp:Label ID="Label1" runat="server" />
<AT:TreeView ID="TreeView1" runat="server" />
