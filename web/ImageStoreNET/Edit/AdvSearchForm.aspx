<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageStoreNET.Edit.AdvSearchForm" MasterPageFile="~/ImageStoreNET/MasterPages/IVEditMaster.Master" %>
<%@ Register TagPrefix="IV" Namespace="ImageStoreNET.Classes.Web.UI" Assembly="ImageStoreNET" %>
<asp:Content ContentPlaceHolderID="EditAreaContent" runat="server">
	<asp:Panel ID="pnlMetaData" runat="server"><IV:Translate ID="Translate1" runat="server" Text="/ImageStoreEPi/EditImageStore/AdvancedSearch/MetaData" /></asp:Panel>
	<asp:Panel ID="pnlCategories" runat="server"><IV:Translate ID="Translate2" runat="server" Text="/ImageStoreEPi/EditImageStore/AdvancedSearch/Categories" />
		<input type="radio" id="rdoCategoryAnd" name="CategorySearchCondition" value="And" runat="server" />
		<input type="radio" id="rdoCategoryOr" name="CategorySearchCondition" value="Or" runat="server" />
	</asp:Panel>
	<asp:Panel ID="pnlIpct" runat="server"><IV:Translate ID="Translate3" runat="server" Text="/ImageStoreEPi/EditImageStore/AdvancedSearch/Iptc" /><asp:PlaceHolder ID="plhIptcFields" runat="server" /></asp:Panel>
	<asp:PlaceHolder ID="plhArchiveOptions" runat="server" />
</asp:Content>
