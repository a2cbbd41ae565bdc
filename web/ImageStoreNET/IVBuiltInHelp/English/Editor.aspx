<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.IVBuiltInHelp.English.Editor" MasterPageFile="~/ImageStoreNET/MasterPages/IVHelpMaster.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
	<h1>The image editor</h1>
	<p>The image editor changes a copy of the image; the original in the archive is kept. Choose a tool in the toolbar, set
	its values and apply it. Every step can be undone until the image is saved.</p>
	<h2>Standard tools</h2>
	<ul>
		<li><b>Change size</b>: sets the width and height of the image, keeping its proportions if you like.</li>
		<li><b>Convert</b>: saves the image in one of the conversion formats of the album.</li>
		<li><b>Rotate</b>: turns the image a quarter turn at a time, or flips it.</li>
		<li><b>Crop</b>: keeps the part of the image you mark, free or in a fixed ratio.</li>
		<li><b>Image map</b>: marks areas of the image that link to pages.</li>
		<li><b>Information</b>: shows the format, size, resolution and colour space of the image.</li>
	</ul>
	<h2>Effects</h2>
	<ul>
		<li><b>Auto levels</b>: spreads the tones of the image over the whole range.</li>
		<li><b>Brightness</b> and <b>Contrast</b>: make the image lighter or darker, flatter or stronger.</li>
		<li><b>Unsharp mask</b>: sharpens the edges in the image.</li>
		<li><b>Grey scale</b>: removes the colours.</li>
	</ul>
	<p>When you are done, insert the edited image in the page, or save it in the archive.</p>
</asp:Content>
