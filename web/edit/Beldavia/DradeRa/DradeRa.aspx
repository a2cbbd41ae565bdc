<%@ Page Language="C#" AutoEventWireup="false" Inherits="DradeRa.Edit.Beldavia.DradeRa.DradeRa" %>
<%@ Import Namespace="DradeRa.Edit.Beldavia.DradeRa" %>
<%@ Import Namespace="DradeRa.Edit.Beldavia.DradeRa.Legacy" %>
<%-- One control holds the dialog: in action mode (ActionMode=1&Action=pageurl) the page clears its controls and sends only a script --%>
<asp:PlaceHolder runat="server">
<html>
<head>
	<title><%= EPiTranslate("Heading", "Insert/edit link") %></title>
	<script type="text/javascript" src="Scripts/DradeRa.js"></script>
<% for( int i = 0; i < AllPlugins.Count; i++ ) { %>
	<%= AllPlugins[i].CustomScripts %>
<% } %>
</head>
<body onload="DradeRaInit(<%= ActiveTargetTab %>);<% for( int i = 0; i < AllPlugins.Count; i++ ) { %><%= AllPlugins[i].InitializingScriptCalls %><% } %>">
<form id="DradeRaForm" onsubmit="return false;">
	<fieldset id="linkArea">
		<legend><%= EPiTranslate("LinkHeading", "Link") %></legend>
		<input type="radio" name="linkRadio" id="linkRadioText" value="" <%= ActiveLinkRadio == "linkRadioText" ? "checked=\"checked\"" : "" %> />
		<label for="linkRadioText"><%= EPiTranslate("LinkText", "Text") %></label><br />
		<input type="radio" name="linkRadio" id="linkRadioImage" value="imageURL" <%= ActiveLinkRadio == "linkRadioImage" ? "checked=\"checked\"" : "" %> />
		<label for="linkRadioImage"><%= EPiTranslate("LinkImage", "Image") %></label>
		<input type="text" id="imageURL" size="40" value="<%= Server.HtmlEncode(Image) %>" /><br />
<% for( int i = 0; i < InformationPlugins.Count; i++ ) { IBeldaviaLinkEditorPlugin plugin = InformationPlugins[i]; %>
		<input type="radio" name="linkRadio" id="linkRadio<%= plugin.UniquePluginName %>" value="<%= plugin.ValueInputID %>" <%= ActiveLinkRadio == "linkRadio" + plugin.UniquePluginName ? "checked=\"checked\"" : "" %> />
		<label for="linkRadio<%= plugin.UniquePluginName %>"><%= Server.HtmlEncode(plugin.ShortDescription) %></label>
		<input type="text" id="<%= plugin.DisplayValueID %>" size="40" readonly="readonly" value="<%= Server.HtmlEncode(plugin.DisplayValue) %>" />
		<%= plugin.ControlButton %><%= plugin.CustomInvisibleHTML %><br />
<% } %>
		<label for="altText"><%= Server.HtmlEncode(AltTextInputHeading) %></label>
		<input type="text" id="altText" size="40" />
	</fieldset>

	<fieldset id="targetArea">
		<legend><%= EPiTranslate("TargetHeading", "Link target") %></legend>
		<input type="button" id="targetTab0" value="<%= EPiTranslate("TabWebPage", "Web page") %>" onclick="DradeRaShowTab(0);" />
		<input type="button" id="targetTab1" value="<%= EPiTranslate("TabFile", "File") %>" onclick="DradeRaShowTab(1);" />
		<input type="button" id="targetTab2" value="<%= EPiTranslate("TabEmail", "E-mail") %>" onclick="DradeRaShowTab(2);" />

		<div id="targetPage0">
			<input type="radio" name="targetRadio" id="targetRadioLocalPage" value="localPageLinkURL" <%= ActiveTargetRadio == "targetRadioLocalPage" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioLocalPage"><%= EPiTranslate("TargetLocalPage", "Page on this site") %></label>
			<input type="text" id="targetLocalPageInputInfo" size="30" readonly="readonly" value="<%= Server.HtmlEncode(LocalPageDisplayValue) %>" />
			<input type="hidden" id="targetLocalPageInputValue" value="<%= Server.HtmlEncode(LocalPageID) %>" />
			<input type="hidden" id="localPageLinkURL" value="<%= Server.HtmlEncode(LocalPageLinkURL) %>" />
			<input type="button" value="..." onclick="DradeRaSelectPage(function(){ <%= LEConfig.GetPageBrowserDialog(PageID) %> });" />
<% if( Languages.Count > 1 ) { %>
			<select id="linkLanguage">
<% foreach( Language language in Languages ) { %>
				<option value="<%= Server.HtmlEncode(language.ID) %>"><%= Server.HtmlEncode(language.Name) %></option>
<% } %>
			</select>
<% } %>
			<br />
			<input type="radio" name="targetRadio" id="targetRadioExternalPage" value="externalURL" <%= ActiveTargetRadio == "targetRadioExternalPage" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioExternalPage"><%= EPiTranslate("TargetExternalPage", "Page on another site") %></label>
			<input type="text" id="externalURL" size="40" value="<%= Server.HtmlEncode(ExternalURL) %>" /><br />
			<input type="radio" name="targetRadio" id="targetRadioAnchor" value="bookmark" <%= ActiveTargetRadio == "targetRadioAnchor" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioAnchor"><%= EPiTranslate("TargetAnchor", "Anchor on this page") %></label>
			<input type="text" id="bookmark" size="20" value="<%= Server.HtmlEncode(Bookmark) %>" /><br />
<% for( int i = 0; i < WebbPageTargetPlugins.Count; i++ ) { IBeldaviaLinkEditorPlugin plugin = WebbPageTargetPlugins[i]; %>
			<input type="radio" name="targetRadio" id="targetRadio<%= plugin.UniquePluginName %>" value="<%= plugin.ValueInputID %>" <%= ActiveTargetRadio == "targetRadio" + plugin.UniquePluginName ? "checked=\"checked\"" : "" %> />
			<label for="targetRadio<%= plugin.UniquePluginName %>"><%= Server.HtmlEncode(plugin.ShortDescription) %></label>
			<input type="text" id="<%= plugin.DisplayValueID %>" size="40" readonly="readonly" value="<%= Server.HtmlEncode(plugin.DisplayValue) %>" />
			<%= plugin.ControlButton %><%= plugin.CustomInvisibleHTML %><br />
<% } %>
		</div>

		<div id="targetPage1">
			<input type="radio" name="targetRadio" id="targetRadioUploadFile" value="localUnifiedFile" <%= ActiveTargetRadio == "targetRadioUploadFile" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioUploadFile"><%= EPiTranslate("TargetUploadedFile", "Uploaded file") %></label>
			<input type="text" id="localUnifiedFile" size="40" value="<%= Server.HtmlEncode(LocalUnifiedFile) %>" />
			<input type="button" value="..." onclick="DradeRaSelectFile('<%= LEConfig.GetFileManagerBrowserUrl(PageID, PageFolderID, ParrentID) %>');" /><br />
			<input type="radio" name="targetRadio" id="targetRadioFile" value="localFileURL" <%= ActiveTargetRadio == "targetRadioFile" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioFile"><%= EPiTranslate("TargetNetworkFile", "File on the network") %></label>
			<input type="text" id="localFileURL" size="40" value="<%= Server.HtmlEncode(LocalFileURL) %>" /><br />
<% for( int i = 0; i < FileTargetPlugins.Count; i++ ) { IBeldaviaLinkEditorPlugin plugin = FileTargetPlugins[i]; %>
			<input type="radio" name="targetRadio" id="targetRadio<%= plugin.UniquePluginName %>" value="<%= plugin.ValueInputID %>" <%= ActiveTargetRadio == "targetRadio" + plugin.UniquePluginName ? "checked=\"checked\"" : "" %> />
			<label for="targetRadio<%= plugin.UniquePluginName %>"><%= Server.HtmlEncode(plugin.ShortDescription) %></label>
			<input type="text" id="<%= plugin.DisplayValueID %>" size="40" readonly="readonly" value="<%= Server.HtmlEncode(plugin.DisplayValue) %>" />
			<%= plugin.ControlButton %><%= plugin.CustomInvisibleHTML %><br />
<% } %>
		</div>

		<div id="targetPage2">
			<input type="radio" name="targetRadio" id="targetRadioEmail" value="mailTo" <%= ActiveTargetRadio == "targetRadioEmail" ? "checked=\"checked\"" : "" %> />
			<label for="targetRadioEmail"><%= EPiTranslate("TargetEmail", "E-mail address") %></label>
			<input type="text" id="mailTo" size="40" value="<%= Server.HtmlEncode(MailTo) %>" /><br />
<% for( int i = 0; i < MailToTargetPlugins.Count; i++ ) { IBeldaviaLinkEditorPlugin plugin = MailToTargetPlugins[i]; %>
			<input type="radio" name="targetRadio" id="targetRadio<%= plugin.UniquePluginName %>" value="<%= plugin.ValueInputID %>" <%= ActiveTargetRadio == "targetRadio" + plugin.UniquePluginName ? "checked=\"checked\"" : "" %> />
			<label for="targetRadio<%= plugin.UniquePluginName %>"><%= Server.HtmlEncode(plugin.ShortDescription) %></label>
			<input type="text" id="<%= plugin.DisplayValueID %>" size="40" readonly="readonly" value="<%= Server.HtmlEncode(plugin.DisplayValue) %>" />
			<%= plugin.ControlButton %><%= plugin.CustomInvisibleHTML %><br />
<% } %>
		</div>
	</fieldset>

	<label for="targetFrame"><%= EPiTranslate("TargetFrame", "Open in") %></label>
	<select id="targetFrame">
		<option value="" <%= TargetFrame == "" ? "selected=\"selected\"" : "" %>><%= EPiTranslate("TargetFrameSame", "Same window") %></option>
		<option value="_blank" <%= TargetFrame == "_blank" ? "selected=\"selected\"" : "" %>><%= EPiTranslate("TargetFrameNew", "New window") %></option>
		<option value="_top" <%= TargetFrame == "_top" ? "selected=\"selected\"" : "" %>><%= EPiTranslate("TargetFrameTop", "Whole window") %></option>
	</select>
	<label for="cssClass"><%= EPiTranslate("CssClass", "Css class") %></label>
	<input type="text" id="cssClass" size="15" value="<%= Server.HtmlEncode(CssClass) %>" />
<% if( LinkIcons != null ) { %>
	<label for="linkIcon"><%= EPiTranslate("LinkIcon", "Icon") %></label>
	<select id="linkIcon">
		<option value=""></option>
<% foreach( string icon in LinkIcons ) { %>
		<option value="<%= Server.HtmlEncode(VirtualIconPath + icon) %>"><%= Server.HtmlEncode(icon) %></option>
<% } %>
	</select>
<% } %>
	<br />
	<input type="button" value="<%= EPiTranslate("ButtonOk", "OK") %>" onclick="DradeRaOk();" />
<% if( !HideDeleteButton ) { %>
	<input type="button" value="<%= EPiTranslate("ButtonDelete", "Remove link") %>" onclick="DradeRaDelete();" />
<% } %>
	<input type="button" value="<%= EPiTranslate("ButtonCancel", "Cancel") %>" onclick="DradeRaClose(null);" />
	<span id="linkToolVersion">DradeRa <%= LinkToolVersion %></span>
	<iframe id="actionFrame" name="actionFrame" src="about:blank" style="display:none"></iframe>
</form>
</body>
</html>
</asp:PlaceHolder>
