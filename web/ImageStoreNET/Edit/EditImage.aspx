<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.EditImage" %>
<%@ Register TagPrefix="IV" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="Header" runat="server" />
	<asp:Label ID="lblInformation" runat="server" />
	<asp:Panel ID="pnlSaveMessages" runat="server"><asp:Label ID="lblPropertiesSavedMessage" runat="server" /><asp:Label ID="lblSaveToCompletePasteMessage" runat="server" /></asp:Panel>
	<asp:Panel ID="pnlEditImage" runat="server">
		<table>
			<tr id="tblValidationError" runat="server"><td><asp:Label ID="txtValidationError" runat="server" /></td></tr>
			<tr><td><asp:Image ID="ImageThumbnail" runat="server" /></td></tr>
			<tr><td><IV:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Name" /> <asp:Label ID="lblName" runat="server" /></td></tr>
			<tr><td><IV:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Album" /> <asp:DropDownList ID="dd_albumList" runat="server" /></td></tr>
			<tr><td><IV:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Categories" /> <asp:Label ID="lblCategories" runat="server" /></td></tr>
			<tr><td><IV:Translate ID="Translate4" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/MetaData" /> <asp:Panel ID="pn_metaData" runat="server"><asp:Label ID="lblMetaData" runat="server" /></asp:Panel></td></tr>
		</table>
		<IV:Translate ID="Translate5" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Save" /> <asp:Button ID="btnAddUpdate" runat="server" />
		<IV:Translate ID="Translate6" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Delete" /> <asp:Button ID="btnDelete" runat="server" />
		<IV:Translate ID="Translate7" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Cancel" /> <asp:Button ID="btnCancel" runat="server" />
		<IV:Translate ID="Translate8" runat="server" Text="/ImageStoreEPi/EditImageStore/EditImage/Required" />
	</asp:Panel>
</form>
</body>
</html>
