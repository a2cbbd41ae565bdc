<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Admin.DataBaseUpdater" %>
<html>
<head><title>ImageVault database updater</title></head>
<body>
<form id="form1" runat="server">
	<h2>Database</h2>
	<p><asp:Button ID="Button1" runat="server" Text="Update database" /></p>
	<h2>Scheduled jobs</h2>
	<p>
		<asp:Button ID="bu_cleanupJob" runat="server" Text="Cleanup job" />
		<asp:Button ID="bu_conversionJob" runat="server" Text="Conversion job" />
		<asp:Button ID="bu_shoppingJob" runat="server" Text="Shopping job" />
		<asp:Button ID="bu_archiverNotificationJob" runat="server" Text="Archiver notification job" />
		<asp:Button ID="bu_importJob" runat="server" Text="Import job" />
		<asp:Button ID="btnScheduleTest" runat="server" Text="Schedule the cleanup job" />
	</p>
	<p><asp:Label ID="la_result" runat="server" /></p>
</form>
</body>
</html>
