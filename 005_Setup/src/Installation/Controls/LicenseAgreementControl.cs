/*
 * Wraps a read-only rich text box that fills the control and shows license text. Callers replace
 * the text through LicenseAgreement, and call Activated to point the box's DefaultFocusControl at
 * InstallationHelper.DefaultControl.
 */
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using Se.AlteTec;
using Se.AlteTec.Installation;
using Installation.Configuration;

namespace Installation.Controls {
	public class LicenseAgreementControl : System.Windows.Forms.UserControl {
		private InformationRichTextBox rtb_licenseMessage;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Replaces the long default text that InitializeComponent assigns. It is usable as soon as
		/// the constructor returns, because the box is created there.
		/// </summary>
		public string LicenseAgreement {
			get { return rtb_licenseMessage.Text; }
			set { rtb_licenseMessage.Text = value; }
		}
		public LicenseAgreementControl() : this(null) { }
		/// <summary>
		/// Registers with the given container when one is passed, so disposing the container also
		/// disposes this control; the parameterless overload passes null and skips this.
		/// </summary>
		public LicenseAgreementControl(IContainer container) {
			if (container != null) {
				container.Add(this);
			}

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.rtb_licenseMessage = new InformationRichTextBox();
			this.SuspendLayout();
			// rtb_licenseMessage
			this.rtb_licenseMessage.DefaultFocusControl = null;
			this.rtb_licenseMessage.Dock = DockStyle.Fill;
			this.rtb_licenseMessage.Location = new Point(0, 0);
			this.rtb_licenseMessage.Name = "rtb_licenseMessage";
			this.rtb_licenseMessage.ReadOnly = true;
			this.rtb_licenseMessage.Size = new Size(560, 272);
			this.rtb_licenseMessage.TabIndex = 14;
			this.rtb_licenseMessage.Text = "LICENSVILLKOR FÖR IMAGEVAULT, EPiSERVER 4.0x PROFESSIONAL™ VERSIONENVIKTIGT. LÄS IGENOM DE ALLMÄNNA VILLKOREN FÖR LICENSAVTALET NEDAN INNAN DU INSTALLERAR OCH ANVÄNDER PROGRAMMET. GENOM ATT DU INSTALLERAR, FRAMSTÄLLER EXEMPLAR AV, LADDAR NED, HAR TILLGÅNG TILL ELLER PÅ ANNAT SÄTT ANVÄNDER PROGRAMVARAN, ACCEPTERAR DU NEDANSTÅENDE LICENSVILLKOR OCH DETTA LICENSAVTAL BLIR DÄRIGENOM BINDANDE. OM DU INTE ACCEPTERAR NÅGOT VILLKOR RETURNERAR DU PROGRAMMET TILL DET FÖRETAG DÄR DU FICK DET MOT FULL ERSÄTTNING FÖR LICENSAVGIFTEN OCH ÅTERGÅNG AV KÖPET.Detta slutanvändaravtal (\"Avtalet\") är ett bindande avtal mellan slutanvändaren (\"Licenstagaren\") och Beldavia Welnotra AB (\"Ägaren\"). Avtalet reglerar installation och bruk av mjukvara identifierad ovan och inkluderar därmed programvara och eventuellt tillhörande medier, skriftligt material och \"online-\" eller elektronisk dokumentation (\"Programvaran\"). Programvaran omfattar även eventuella uppdateringar och tillägg till den ursprungliga Programvaran som tillhandahållits av Ägaren.Programvaran kan anpassas och vidareutvecklas. Sådan vidareutveckling skall bara göras av en av Ägaren auktoriserad utvecklare. Sådan utvecklare benämns i detta avtal \"Licensgivare\". Vidareutveckling och anpassning som tillhandahålls tillsammans med eller i anslutning till Programvaran skall regleras i särskilt avtal.Licenstagarens rättigheter och skyldigheter specificeras nedan och omfattar endast installation och användning av Programvaran enligt detta Avtal. Programvaran säljs inte, den licensieras. Äganderätten och samtliga ej uttryckligen upplåtna rättigheter till Programvaran kvarstår hos Ägaren. Programvaran skyddas av upphovsrättslagstiftning och internationella upphovsrättskonventioner samt andra immaterialrättsliga lagar och konventioner\n\n1.LICENSENS OMFATTNING \n\nDenna licens ger Licenstagaren rätt att - installera, använda, ha tillgång till, visa, köra eller på annat sätt interaktivt arbeta med ett exemplar av Programvaran, på en enskild dator, nätverksserver eller arbetsstation.För det fall att Programvaran tillhandahållits utan att vara fixerad till ett media, får Licenstagaren skapa en säkerhetskopia för arkiveringsändamål. Ägaren förbehåller sig samtliga rättigheter som inte uttryckligen beviljas.Programvaran kan anpassas och vidareutvecklas av en av Ägaren auktoriseradutvecklare. Sådan utvecklare benämns i detta avtal \"Licensgivare\". Ansvar och rättigheter vid vidareutveckling och anpassning av Programvaran skall regleras i särskilt avtal mellan Licenstagare och Licensgivare. I händelse av att sådant avtal ej träffats eller kommit till stånd, gäller att Licenstagaren endast har rätt att installera och använda en sådan utveckling i enlighet med detta avtal.2.KORT BESKRIVNING AV RÄTTIGHETER + BEGRÄNSNINGAR- Licenstagaren får ej hyra ut, leasa ut, låna ut, distribuera, återförsälja, vidareförsälja eller annars tillhandahålla Programvaran till annan mot eller utan ersättning annat än som en del av en fullständig överlåtelse av Programvaran.- Licenstagaren har inte, förutom vad som är uttryckligen tillåtet enligt lag, rätt att förändra, dekompilera eller på annat sätt utnyttja koden till Programvaran. Den första Licenstagaren av Programvaran har rätt att endast en gång göra en permanent överlåtelse av detta Avtal och denna Programvara direkt till en slutanvändare. Denna överlåtelse måste innehålla hela Programvaran (inklusive samtliga komponenter, media och skriftligt material, eventuella uppgraderingar) och köparen måste uttryckligen och skriftligen acceptera detta Avtal. Programvaran kan innehålla teknologi som gör det möjligt att dela applikationer mellan två eller fler datorer, även om applikationen endast är installerad på en av datorerna. Licenstagaren har rätt att använda denna teknologi, i enlighet med licens, tillsammans med Ägarens och Microsofts applikationsprodukter för flerpartskonferenser. 3.UPPSÄGNINGDetta Avtal gäller tills det att det sägs upp. Licenstagaren kan säga upp Avtalet när som helst. Avtalet upphör automatiskt att gälla, utan underrättelse, om Licenstagaren bryter mot något av villkoren i detta Avtal. I båda fall måste Licenstagaren förstöra samtliga exemplar av Programvaran och samtliga dess komponenter. 4.UPPHOVSRÄTT & IMMATERIALRÄTTÄgande-, varumärkes- och upphovsrättigheter till Programvaran  (inklusive, men utan begränsning till, avbilder, animationer, text och tillbehörsprogram (\"applets\") som inarbetats i Programvaran), medföljande skriftligt material och eventuella exemplar av  Programvaran, tillkommer Ägaren. Äganderätten och immaterialrättigheterna till det innehåll som Licenstagaren kan få tillgång till genom användning av Programvaran, tillkommer respektive ägare av innehållet och kan vara skyddat av upphovsrättslig lagstiftning eller andra immaterialrättsliga lagar och konventioner. Detta Avtal beviljar Licenstagaren inte några rättigheter att använda sådant innehåll.5.ANMÄRKNING OM SÄKERHETVid användning av Internet bör Licenstagaren särskilt uppmärksamma säkerhetsaspekterna. Säkerhetshål kan finnas eller upptäckas i standardprogram. Detta är särskilt vanligt i marknadsdominerande applikationer och plattformar. Ägaren och Licensgivaren uppmanar därför Licenstagaren att noga följa upp och bevaka utvecklingen på området, för att kunna förebygga och säkerställa säkerheten vid användning av Programvaran.Små fel eller misstag vid konfigurering och/eller installation kan förorsaka eller resultera i säkerhetsproblem.INTE UNDER NÅGRA OMSTÄNDIGHETER, INKLUSIVE OAKTSAMHET, SKALL ÄGARE ELLER LICENSGIVARE ANSES ERSÄTTNINGSSKYLDIGA FÖR DIREKTA ELLER INDIREKTA SKADOR SOM FÖLJER FRÅN ANVÄNDANDE ELLER OFÖRMÅGA ATT KUNNA ANVÄNDA PROGRAMVARAN. DETTA GÄLLER ÄVEN OM ÄGAREN ELLER LICENSGIVAREN SKULLE HA INFORMERATS OM MÖJLIGHETEN TILL SÅDANA SAMBAND. Denna fördelning av risken reflekteras i priset för licensen. Inte i något fall ska ersättning kunna överstiga kostnaden för Programvaran.6.BEGRÄNSAD GARANTI Licenstagaren åtar sig att innan installation och användning av Programvaran genomföra kontroll av funktionalitet, prestanda och kvalitet. Fel och brister kan inte uteslutas i Programvaran, och Licenstagaren är införstådd med att all installationoch användning  sker på Licenstagarens risk. ÄGARE OCH LICENSGIVARE ÅTAR SIG INGA DIREKTA ELLER INDIREKTA GARANTIÅTAGANDEN BETRÄFFANDE SÄLJBARHET ELLER LÄMPLIGHET FÖR SÄRSKILDA ÄNDAMÅL. SKULLE PROGRAMVARAN VISA SIG HA DEFEKTER MÅSTE LICENSTAGAREN STÅ FÖR HELA KOSTNADEN FÖR NÖDVÄNDIG SERVICE, REPARATION OCH  KORRIGERING. ÄGARE, LICENSGIVARE, DISTRIBUTÖR OCH ÅTERFÖRSÄLJARE GARANTERAR DÄRMED INTE ATT PROGRAMVARAN KOMMER ATT SVARA UPP MOT LICENSTAGARENS ÖNSKEMÅL, ELLER ATT DET KOMMER ATTFUNGERA UTAN AVBROTT, SÄKERT ELLER FELFRITT ELLER ATT BRISTER KOMMERATT KORRIGERAS.Förtydligande: EPiServer installeras tillsammans med programvaror från Microsoft. ElektroPosts begränsade garanti motsvarar därför de garantier Microsoft har för sina programvaror.7.BEGRÄNSAD SKADESTÅNDSSKYLDIGHETINTE UNDER NÅGRA OMSTÄNDIGHETER SKALL ÄGARE, LICENSGIVARE ELLER LEVERANTÖR BLI ELLER ANSES ERSÄTTNINGSSKYLDIGA FÖR SKADOR, INKLUSIVE DIREKTA OCH INDIREKTA UTGIFTER, FÖRLORAD INTÄKT, KAPITALFÖRLUST ELLER ANDRA SKADOR SOM HAR UPPSTÅTT VID ANVÄNDNING AV ELLER OFÖRMÅGA ATT ANVÄNDA PROGRAMVARAN. Denna allokering av risk reflekteras i priset för licensen att använda Programvaran. Inte i något fall skall ersättningen kunna överstiga kostnaden för denna licens.8.SUPPORTIngen support, uppgraderingar eller uppdateringar tillhandahålls under detta avtal. Support av Programvaran tillhandahålls inte av Ägaren, eller bolag ingående eller relaterade till Ägaren. Licenstagaren hänvisas till dokumentation och till Licensgivarens support.9.LAGVAL + TVISTELÖSNINGTvist avseende giltighet, tolkning, tillämplighet eller tillämpning av detta avtal samt därur härflytande rättsförhållanden skall slutligt avgöras enligt förenklat skiljeförfarande. Skiljeförfarandet skall äga rum i Sverige. Vid tolkning av detta avtal skall svensk lag tillämpas. 10.ÖVRIGTDetta Avtal konstituerar hela avtalet och alla överenskommelser mellan parterna samt ersätter alla tidigare förhandlingar, åtaganden och skrivelser i anslutning därtill.Ändringar eller tillägg till detta avtal skall för att vara gällande mellan parterna ske i skriftlig form.Om Licenstagaren har frågor om detta Avtal eller i övrigt önskar kontakt med Ägaren ombeds denne kontakta Beldavia Welnotra AB/ Exempelgatan 1/ 000 00 Exempelstad/ Sweden, phone +46 (0)000 00 00 00, fax +46 (0)000 00 00 01, mailto:imagevault@vendor.example.";
			// LicenseAgreementControl
			this.Controls.Add(this.rtb_licenseMessage);
			this.Name = "LicenseAgreementControl";
			this.Size = new System.Drawing.Size(560, 272);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Reads InstallationHelper.DefaultControl at call time, replacing the null that
		/// InitializeComponent set.
		/// </summary>
		public void Activated() {
			rtb_licenseMessage.DefaultFocusControl = InstallationHelper.DefaultControl;
		}
	}
}
