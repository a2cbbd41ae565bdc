<%@ Page Language="C#" Inherits="ImageStoreNET.Edit.EditImage2" MasterPageFile="~/ImageStoreNET/MasterPages/IVEditMaster.Master" %>
<%@ Register TagPrefix="IV" TagName="AjaxEditImageControl" Src="~/ImageStoreNET/Controls/AjaxEditImageControl.ascx" %>
<asp:Content ContentPlaceHolderID="FullContent" runat="server">
	<IV:AjaxEditImageControl ID="imageEditControl" runat="server" />
</asp:Content>
