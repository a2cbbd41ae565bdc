<%@ Page Language="C#" AutoEventWireup="false" Inherits="ImageVault.Templates.AlbumExample" %>
<%@ Register TagPrefix="iv" Namespace="ImageStoreNET.Developer.WebControls" Assembly="ImageStoreNET" %>
<html>
<head><title>Album</title></head>
<body>
<form runat="server">
	<iv:IVAlbumTree ID="AlbumTree" runat="server">
		<ItemTemplate><a class="album" href="?album=<%# Container.CurrentAlbum.Id %>"><%# Container.CurrentAlbum.Name %></a><br /></ItemTemplate>
	</iv:IVAlbumTree>
	<iv:IVFileSearch ID="FileSearch" runat="server" Recursive="true">
		<ItemTemplate><div class="hit"><%# Container.CurrentFile.Title %></div></ItemTemplate>
		<NoFilesTemplate><div class="nohits">No files found</div></NoFilesTemplate>
	</iv:IVFileSearch>
	<iv:IVFileList ID="FileList" runat="server">
		<ItemTemplate>
			<div class="file">
				<iv:IVImage runat="server" ImageWidth="100" />
				<span class="title"><%# Container.CurrentFile.Title %></span> (<%# Container.CurrentFile.FileName %>, <%# Container.CurrentFile.Width %>x<%# Container.CurrentFile.Height %>)
				<iv:IVMetaDataList runat="server"><ItemTemplate><span class="metadata"><%# Container.CurrentMetaData.Name %>: <%# Container.CurrentMetaData.Value %></span></ItemTemplate></iv:IVMetaDataList>
				<iv:IVCategoryList runat="server"><ItemTemplate><span class="category"><%# Container.CurrentCategory.Name %></span></ItemTemplate></iv:IVCategoryList>
				<iv:IVConversionFormatList runat="server"><ItemTemplate><a class="format" href="<%# Container.CurrentFormat.LinkURL %>"><%# Container.CurrentFormat.Name %></a></ItemTemplate></iv:IVConversionFormatList>
			</div>
		</ItemTemplate>
	</iv:IVFileList>
</form>
</body>
</html>
