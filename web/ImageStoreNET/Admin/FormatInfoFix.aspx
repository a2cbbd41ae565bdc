<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.FormatInfoFix" %>
<html>
<head><title>ImageVault</title></head>
<body>
<form id="form1" runat="server">
	<asp:PlaceHolder ID="plhMessages" runat="server" />
	<asp:PlaceHolder ID="plhFormatStatus" runat="server" />
	<asp:PlaceHolder ID="plhMissingMessage" runat="server">
		<p>Press the button to read the format information of the files that lack it, ten files at a time.</p>
		<input type="submit" value="Repair format information" />
	</asp:PlaceHolder>
</form>
<% if (RePostNeeded) { %>
<script type="text/javascript">document.forms[0].submit();</script>
<% } %>
</body>
</html>
