<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.ConversionFormatForm" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h2><iv:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/Heading" /></h2>
	<p><asp:Button ID="btnNew" runat="server" /></p>
	<table>
		<tr>
			<td><b><iv:Translate ID="tr_Name" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/NameCol" /></b></td>
			<td><b><iv:Translate ID="tr_format" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/FormatCol" /></b></td>
			<td><b><iv:Translate ID="tr_width" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/WidthCol" /></b></td>
			<td><b><iv:Translate ID="tr_height" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/HeightCol" /></b></td>
			<td><b><iv:Translate ID="tr_dpi" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/DPICol" /></b></td>
			<td><b><iv:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityCol" /></b></td>
			<td><b><iv:Translate ID="tr_keepAspectRatio" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioCol" /></b></td>
		</tr>
		<asp:Label ID="lblConversions" runat="server" />
	</table>
	<asp:Label ID="lblCategories" runat="server" />
	<asp:Panel ID="pnlNewEdit" runat="server">
		<h3><asp:Label ID="lblNewEditTitle" runat="server" /></h3>
		<table>
			<tr id="tblValidationError" runat="server"><td colspan="2"><asp:Label ID="txtValidationError" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/NameCol" /></td><td><asp:TextBox ID="tb_name" runat="server" /><asp:TextBox ID="txtConversion" runat="server" Visible="false" /></td></tr>
			<tr><td><iv:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/FormatCol" /></td><td><asp:DropDownList ID="dd_imageFormatList" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/WidthCol" /></td><td><asp:TextBox ID="tb_width" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate6" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/HeightCol" /></td><td><asp:TextBox ID="tb_height" runat="server" /></td></tr>
			<tr><td><iv:Translate ID="Translate7" runat="server" Text="/ImageStoreEPi/ConversionFormatsAdmin/DPICol" /></td><td><asp:TextBox ID="tb_dpi" runat="server" /></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityCol") %></td><td><asp:TextBox ID="tb_compressionQuality" runat="server" /> <%= Translate("/ImageStoreEPi/ConversionFormatsAdmin/CompressionQualityDescription") %></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/ConversionFormatsAdmin/KeepAspectRatioCol") %></td><td><asp:CheckBox ID="cb_keepAspectRatio" runat="server" /></td></tr>
			<tr><td><%= Translate("/ImageStoreEPi/ConversionFormatsAdmin/ICCProfileCol") %></td><td><asp:PlaceHolder ID="plhIccProfiles" runat="server" /></td></tr>
			<tr><td id="Td1" runat="server" colspan="2">
				<asp:Button ID="btnAdd" runat="server" />
				<asp:Button ID="btnUpdate" runat="server" />
				<asp:Button ID="btnDelete" runat="server" />
				<asp:Button ID="btnCancel" runat="server" />
			</td></tr>
		</table>
	</asp:Panel>
</form>
</body>
</html>
