<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ShowImage2" %>
<%@ Register TagPrefix="IV" TagName="EditImageControl" Src="~/ImageStoreNET/Controls/EditImageControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Panel ID="pnlViewImage" runat="server" />
	<asp:Panel ID="pnlEditImage" runat="server"><IV:EditImageControl ID="EditImageControl1" runat="server" /></asp:Panel>
</form>
</body>
</html>
