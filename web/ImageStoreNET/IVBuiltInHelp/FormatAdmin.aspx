<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.IVBuiltInHelp.FormatAdmin" MasterPageFile="~/ImageStoreNET/MasterPages/IVHelpMaster.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
	<h1>Conversion formats</h1>
	<p>A conversion format describes a version of the images that ImageVault makes from the originals, for example a
	small JPEG for the web pages. The formats an album uses are chosen in the album's settings.</p>
	<ul>
		<li><b>Name</b>: the name editors see when they choose a format.</li>
		<li><b>Format</b>: the file type of the converted images (JPEG, GIF, PNG, TIFF, ...).</li>
		<li><b>Width</b> and <b>Height</b>: the size in pixels; leave one empty to let the other decide.</li>
		<li><b>DPI</b>: the resolution stored in the converted image.</li>
		<li><b>Compression quality</b>: for JPEG, from 1 (smallest file) to 100 (best image).</li>
		<li><b>Keep aspect ratio</b>: the image keeps its proportions within the width and height.</li>
		<li><b>ICC profile</b>: the colour profile the image is converted to, where ICC profiles are enabled.</li>
	</ul>
	<p>A format that is used by an album or by images can't be deleted.</p>
</asp:Content>
