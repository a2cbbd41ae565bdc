<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.Menu" %>
<%@ Register TagPrefix="IV" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<%@ Register TagPrefix="IV" TagName="AlbumTreeControl" Src="~/ImageStoreNET/Controls/AlbumTreeControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<IV:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/EditImageStore/Menu/Search" />
	<input type="button" id="btnSearch" runat="server" />
	<a id="lnkAdvancedSearch" runat="server"></a>
	<IV:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/EditImageStore/Menu/AdvancedSearch" />
	<input type="hidden" id="applicationMode" runat="server" />
	<asp:Panel ID="pnlAddImage" runat="server"><IV:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/EditImageStore/Menu/AddImage" /></asp:Panel>
	<table><tr><td id="MenuData" runat="server"><IV:AlbumTreeControl ID="atc_tree" runat="server" /></td></tr></table>
</form>
</body>
</html>
