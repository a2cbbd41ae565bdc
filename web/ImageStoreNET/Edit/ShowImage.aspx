<%@ Page Language="C#" Inherits="ImageStoreNET.Edit.ShowImage" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<h1><asp:Literal ID="ltrHeading" runat="server" /></h1>
	<asp:PlaceHolder ID="plhFileInformation" runat="server" />
	<asp:Panel ID="pnlViewImage" runat="server">
		<asp:PlaceHolder ID="plhPreview" runat="server"><asp:Image ID="imgPreview" runat="server" /></asp:PlaceHolder>
		<asp:PlaceHolder ID="plhMediaPreview" runat="server" />
		<asp:LinkButton ID="btnChangeView" runat="server" OnClick="ShowImageChangeView_Click" />
	</asp:Panel>
</form>
</body>
</html>
