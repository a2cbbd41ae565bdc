<%@ Control Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Controls.ShowImagesControl" %>
<asp:PlaceHolder ID="plhAlbumRights" runat="server" />
<asp:PlaceHolder ID="plhConversionFormats" runat="server" />
