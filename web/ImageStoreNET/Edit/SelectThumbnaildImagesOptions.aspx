<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.SelectThumbnaildImagesOptions" MasterPageFile="~/ImageStoreNET/MasterPages/IVEditMaster.Master" %>
<asp:Content ContentPlaceHolderID="FullContent" runat="server">
	<asp:PlaceHolder ID="plhImages" runat="server" />
</asp:Content>
