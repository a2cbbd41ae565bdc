<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.Search" %>
<%@ Register TagPrefix="IV" TagName="ShowImagesControl" Src="~/ImageStoreNET/Controls/ShowImagesControl.ascx" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:Label ID="SearchResult" runat="server" />
	<asp:Label ID="lblErrorMessage" runat="server" />
	<asp:DataList ID="ImagesList" runat="server" />
	<IV:ShowImagesControl ID="ShowImagesControl1" runat="server" />
</form>
</body>
</html>
