<%@ Page Language="C#" Inherits="ImageStoreNET.Edit.ChangeOriginal" MasterPageFile="~/ImageStoreNET/MasterPages/IVEditMaster.Master" %>
<asp:Content ContentPlaceHolderID="FullContent" runat="server">
	<asp:PlaceHolder ID="plhErrorInvalidChangeFormat" runat="server" />
	<asp:PlaceHolder ID="plhChangeOriginal" runat="server" />
	<a id="applyButton" runat="server"></a>
	<asp:LinkButton ID="btnHistory" runat="server" />
	<asp:PlaceHolder ID="plhHistory" runat="server"><asp:PlaceHolder ID="lblHistory" runat="server" /></asp:PlaceHolder>
</asp:Content>
