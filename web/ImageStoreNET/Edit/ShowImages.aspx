<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.ShowImages" %>
<%@ Register TagPrefix="IV" TagName="ShowImagesControl" Src="~/ImageStoreNET/Controls/ShowImagesControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="ImagesLabel" runat="server" />
	<asp:Label ID="lblErrorMessage" runat="server" />
	<IV:ShowImagesControl ID="ShowImagesControl1" runat="server" />
</form>
</body>
</html>
