<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.Albums" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="la_script" runat="server" />
	<asp:Panel ID="pa_error" runat="server"><asp:Label ID="txtError" runat="server" /></asp:Panel>
	<asp:Panel ID="pa_edit" runat="server">
		<h2><asp:Label ID="lblNewEditTitle" runat="server" /></h2>
		<table>
			<tr id="tblValidationError" runat="server"><td colspan="2"><asp:Label ID="txtValidationError" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/NameCol" /></td><td><asp:TextBox ID="txtAlbum" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/DescriptionCol" /></td><td><asp:TextBox ID="txtAlbumDesc" runat="server" TextMode="MultiLine" /></td></tr>
			<asp:PlaceHolder ID="plhSizeRestriction" runat="server">
			<tr><td><iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/SizeRestrictionCol" /></td><td><input type="text" name="sizeRestriction" value="<%= SelectedFileSizeRestriction %>" /> <%= MaxFileRestrictionSizeMessage %></td></tr>
			</asp:PlaceHolder>
			<tr><td><iv:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/ParentAlbumCol" /></td><td><asp:Label ID="la_path" runat="server" /></td></tr>
		</table>
		<h3><iv:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/MetaDataHeading" /></h3>
		<table><asp:Label ID="lblMetaData" runat="server" /></table>
		<h3><iv:Translate ID="Translate6" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/ConversionFormatsHeading" /></h3>
		<table><asp:Label ID="lb_conversionFormat" runat="server" /></table>
		<p><iv:Translate ID="Translate7" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/MetaDataInfo" /></p>
		<p><iv:Translate ID="Translate8" runat="server" Text="/ImageStoreEPi/AlbumsAdmin/ConversionFormatsInfo" /></p>
		<p>
			<asp:Button ID="btnAdd" runat="server" />
			<asp:Button ID="btnUpdate" runat="server" />
			<asp:Button ID="btnDelete" runat="server" />
		</p>
	</asp:Panel>
</form>
</body>
</html>
