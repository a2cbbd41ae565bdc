<%@ Page Language="C#" AutoEventWireup="true" Inherits="ImageStoreNET.IVBuiltInHelp.Svenska.Editor" MasterPageFile="~/ImageStoreNET/MasterPages/IVHelpMaster.Master" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
	<h1>Bildredigeraren</h1>
	<p>Bildredigeraren ändrar en kopia av bilden; originalet i arkivet behålls. Välj ett verktyg i verktygsfältet, ange
	dess värden och använd det. Varje steg kan ångras tills bilden sparas.</p>
	<h2>Standardverktyg</h2>
	<ul>
		<li><b>Ändra storlek</b>: anger bildens bredd och höjd, med bibehållna proportioner om du vill.</li>
		<li><b>Konvertera</b>: sparar bilden i ett av albumets konverteringsformat.</li>
		<li><b>Rotera</b>: vrider bilden ett kvarts varv i taget, eller speglar den.</li>
		<li><b>Beskär</b>: behåller den del av bilden du markerar, fritt eller i ett fast förhållande.</li>
		<li><b>Bildkarta</b>: markerar ytor i bilden som länkar till sidor.</li>
		<li><b>Information</b>: visar bildens format, storlek, upplösning och färgrymd.</li>
	</ul>
	<h2>Effekter</h2>
	<ul>
		<li><b>Autonivåer</b>: sprider bildens toner över hela skalan.</li>
		<li><b>Ljusstyrka</b> och <b>Kontrast</b>: gör bilden ljusare eller mörkare, flackare eller kraftigare.</li>
		<li><b>Oskarp mask</b>: skärper kanterna i bilden.</li>
		<li><b>Gråskala</b>: tar bort färgerna.</li>
	</ul>
	<p>När du är klar infogar du den redigerade bilden på sidan, eller sparar den i arkivet.</p>
</asp:Content>
