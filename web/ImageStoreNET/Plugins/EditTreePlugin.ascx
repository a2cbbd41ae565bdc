<%@ Control Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Plugins.EditTreePlugin" %>
<%@ Register TagPrefix="IV" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<script src="<%= ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.RootDir() %>ImageStoreNet/Scripts/DialogManager.js" type="text/javascript"></script>
<asp:Panel ID="pnlEdit" runat="server"><a href="#" onclick="<%= OpenIVLink %>; return false;">ImageVault</a></asp:Panel>
<asp:Panel ID="pnlAdmin" runat="server"><a href="<%= ImageStoreNET.Classes.Data.DataFactory.Instance.IConfig.RootDir() %>ImageStoreNET/Admin/Default.aspx">ImageVault</a></asp:Panel>
<asp:Panel ID="pnlNoAccess" runat="server"><IV:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/Application/NoAccess" /></asp:Panel>
<asp:Panel ID="pnlDownloadInstructions" runat="server" />
<asp:Label ID="RssFeed" runat="server" />
<asp:Label ID="lblVersion" runat="server" />
