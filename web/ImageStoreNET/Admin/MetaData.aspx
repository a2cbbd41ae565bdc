<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.MetaDataForm" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h2><iv:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/Heading" /></h2>
	<p><asp:Button ID="btnNew" runat="server" /></p>
	<asp:Label ID="lblAlbums" runat="server" />
	<table>
		<asp:PlaceHolder ID="plhMetadataHeadings" runat="server">
		<tr>
			<td><b><iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/NameCol" /></b></td>
			<td><b><iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/DataTypeCol" /></b></td>
			<td><b><iv:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/DescriptionCol" /></b></td>
			<td><b><iv:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/IptcKeyCol" /></b></td>
			<td><b><iv:Translate ID="Translate6" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/MustBeEnteredCol" /></b></td>
			<td><b><iv:Translate ID="Translate7" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/DefaultShowCol" /></b></td>
			<td><b><iv:Translate ID="Translate8" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/UseAsAltTextCol" /></b></td>
		</tr>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="lblMetaData" runat="server" />
	</table>
	<asp:Panel ID="pnlNewEdit" runat="server">
		<h3><asp:Label ID="lblNewEditTitle" runat="server" /></h3>
		<table>
			<tr id="tblValidationError" runat="server"><td colspan="2"><asp:Label ID="txtValidationError" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate9" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/NameCol" /></td><td><asp:TextBox ID="txtMetaData" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate10" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/DescriptionCol" /></td><td><asp:TextBox ID="txtMetaDataDesc" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate11" runat="server" Text="/ImageStoreEPi/MetaDataAdmin/DataTypeCol" /></td><td><asp:DropDownList ID="dd_dataType" runat="server" AutoPostBack="true" /></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/MetaDataAdmin/IptcKeyCol") %></td><td><asp:DropDownList ID="ddIptcKeys" runat="server" /></td></tr>
			<tr><td id="Td1" runat="server" colspan="2">
				<asp:CheckBox ID="chkMustBeEntered" runat="server" /> <%= Translate("/ImageStoreEPi/MetaDataAdmin/MustBeEnteredCol") %>
				<asp:CheckBox ID="chkDefaultShow" runat="server" /> <%= Translate("/ImageStoreEPi/MetaDataAdmin/DefaultShowCol") %>
				<asp:CheckBox ID="chkUseAsAltText" runat="server" /> <%= Translate("/ImageStoreEPi/MetaDataAdmin/UseAsAltTextCol") %>
			</td></tr>
			<tr><td colspan="2">
				<asp:Button ID="btnAdd" runat="server" />
				<asp:Button ID="btnUpdate" runat="server" />
				<asp:Button ID="btnDelete" runat="server" />
				<asp:Button ID="btnCancel" runat="server" />
			</td></tr>
			<tr><td id="cellMetadataUsage" runat="server" colspan="2"></td></tr>
		</table>
	</asp:Panel>
</form>
</body>
</html>
