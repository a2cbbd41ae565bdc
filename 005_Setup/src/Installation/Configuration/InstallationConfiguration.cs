/*
 * Holds the installer's settings as an object that XmlSerializer can read and write.
 * LoadConfiguration reads a file into an instance, and SaveConfiguration writes one back. Only the
 * public fields and read/write properties are stored: the folder and delete-item arrays, virtual
 * directories, key/value entries, a raw XmlElement and installer classes. Most named properties
 * are read-only lookups into the Values list, each with a fixed fallback, so they are worked out
 * on every read and never written to the file. The lists are created lazily, so callers get an
 * empty list instead of null when the file leaves an element out.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Se.AlteTec.Installation;
using Se.AlteTec.Data;

#pragma warning disable 

namespace Installation.Configuration
{

	/// <summary>
	/// XmlSerializer creates the instance through the public parameterless constructor before it
	/// fills the members. Private fields are never written, so state is saved only through the
	/// public members.
	/// </summary>
	public class InstallationConfiguration : IConfigurationList
	{
		private VirtualDirectorySettingsList _virtualDirectories = null;		
		/// <summary>
		/// Stored as a &lt;Folders&gt; element with one &lt;Folder&gt; child per string. If the
		/// element is missing, this field stays null, unlike the lazily created lists.
		/// </summary>
		[XmlArray(ElementName="Folders"), XmlArrayItem(ElementName="Folder")]
		public string[] Folders;
		
		/// <summary>
		/// Uses the same layout as Folders, with &lt;DeleteItems&gt;/&lt;DeleteItem&gt;. It is also
		/// left null when the element is absent.
		/// </summary>
		[XmlArray(ElementName="DeleteItems"), XmlArrayItem(ElementName="DeleteItem")]
		public string[] DeleteItems;

		private ApplicationConfigurationValueList _values;
		/// <summary>
		/// Raw XML kept as it is, with no lazy default, so WebConfig is null when the file has
		/// none.
		/// </summary>
		private XmlElement _webConfig;
		private InstallerClassList _installerClasses;

		/// <summary>
		/// Creates an empty list on first read, so callers can add to it or enumerate it even when
		/// the file had no such element. Assigning null only lasts until the next read.
		/// </summary>
		public VirtualDirectorySettingsList VirtualDirectories
		{
			get
			{
				if ( _virtualDirectories == null )
				{
					_virtualDirectories = new VirtualDirectorySettingsList();
				}
				return _virtualDirectories;
			}
			set{ _virtualDirectories = value; }
		}

		/// <summary>
		/// Key/value store behind every lookup property and both indexers. It is created lazily
		/// like VirtualDirectories, so lookups on a fresh instance search an empty list instead of
		/// failing on null.
		/// </summary>
		public ApplicationConfigurationValueList Values
		{
			get
			{
				if ( _values == null )
				{
					_values = new ApplicationConfigurationValueList();
				}
				return _values;
			}
			set{ _values = value; }
		}

		/// <summary>
		/// Passes the key and the caller's fallback to the Values indexer, which decides what a
		/// missing key returns.
		/// </summary>
		public string this[string key,string defaultValue]
		{
			get{ return Values[key,defaultValue]; }
		}
		
		
		/// <summary>
		/// Same lookup with null passed as the fallback.
		/// </summary>
		public string this[string key]
		{
			get{ return this[key,null]; }
		}

		public XmlElement WebConfig
		{
			get{ return _webConfig; }
			set{ _webConfig = value; }
		}

		/// <summary>
		/// Also created lazily on first read; assigning null lasts only until the next read.
		/// </summary>
		public InstallerClassList InstallerClasses
		{
			get
			{
				if ( _installerClasses == null )
				{
					_installerClasses = new InstallerClassList();
				}
				return _installerClasses;
			}
			set{ _installerClasses = value; }
		}


		/// <summary>
		/// True only when the custom connection-string entry is present and non-empty. For example,
		/// a value of "" gives false and "Server=x" gives true. The lookup runs twice per call.
		/// </summary>
		public bool InstallSettings_SelectCustomDatabase
		{
			get{ return ( WebConfigKey_CustomDatabaseConnectionString != null &&
				WebConfigKey_CustomDatabaseConnectionString.Length > 0); }
		}

		/// <summary>
		/// bool.Parse accepts only "true" or "false", in any case and with surrounding whitespace.
		/// Any other stored text, such as "yes" or "1", throws FormatException here instead of
		/// falling back to false.
		/// </summary>
		public bool InstallSettings_PromptForLicenseFile
		{
			get{ return bool.Parse(Values["InstallSettings_PromptForLicenseFile","false"]); }
		}


		/// <summary>
		/// Null fallback, so an absent entry reaches the caller as null and must be checked.
		/// </summary>
		public string License_ProductName
		{
			get{ return Values["License_ProductName",null]; }
		}

		/// <summary>
		/// Null fallback; InstallSettings_SelectCustomDatabase relies on it to report false when
		/// the key is absent.
		/// </summary>
		public string WebConfigKey_CustomDatabaseConnectionString
		{
			get{ return Values["WebConfigKey_CustomDatabaseConnectionString",null]; }
		}

		public string WebConfigKey_CustomConfigPath
		{
			get{ return Values["WebConfigKey_CustomConfigPath",null]; }
		}

		/// <summary>
		/// From here on the texts have built-in fallbacks, so the wizard shows these defaults
		/// unless the configuration file sets the key.
		/// </summary>
		public string ProductName
		{
			get{ return Values["ProductName","ImageVaultNET"]; }
		}

		public string InstallProcedure_Welcome_TitleRow_1
		{
			get{ return Values["InstallProcedure_Welcome_TitleRow_1","Welcome to EPiServer module installation"]; }
		}

		public string InstallProcedure_EnterSQLServer_TitleRow_2
		{
			get{ return Values["InstallProcedure_EnterSQLServer_TitleRow_2","Select the SQL server where you want to store the database."]; }
		}

		/// <summary>
		/// Empty-string fallback, unlike the null fallbacks above, so the result can be used
		/// without a null check.
		/// </summary>
		public string InstallProcedure_EnterSQLServer_DefaultDatabaseName
		{
			get{ return Values["InstallProcedure_EnterSQLServer_DefaultDatabaseName",""]; }
		}

		public string InstallProcedure_ReadyToInstall_TitleRow_2
		{
			get{ return Values["InstallProcedure_ReadyToInstall_TitleRow_2","Press finish to install ImageVault."]; }
		}

		public string InstallProcedure_SelectWebServer_TitleRow_1
		{
			get{ return Values["InstallProcedure_SelectWebServer_TitleRow_1","EPiServer Installation"]; }
		}

		public string InstallProcedure_SelectWebServer_TitleRow_2
		{
			get{ return Values["InstallProcedure_SelectWebServer_TitleRow_2","Select where the EPiServer installation is located."]; }
		}
		
		public string Title
		{
			get{ return Values["Title","EPiServer module Installation"]; }
		}

		public string GreetingMessage
		{
			get{ return Values["GreetingMessage","This wizard will help you install ImageVaultNET for EPiServer 4.0.0.21 and above.\n\nPlease send an email to mailto:support@vendor.example if you have any problems with the installation.\n\nImageGlue.NET and Ghostscript will also be installed during the installation process.\n"]; }
		}

		public string LicenseMessage
		{
			// The fallback is a long fixed text used only when the file has no LicenseMessage
			// entry. A configured value replaces it entirely.
			get{ return Values["LicenseMessage","LICENSVILLKOR FÖR IMAGEVAULT, EPiSERVER 4.0x PROFESSIONAL™ VERSIONENVIKTIGT. LÄS IGENOM DE ALLMÄNNA VILLKOREN FÖR LICENSAVTALET NEDAN INNAN DU INSTALLERAR OCH ANVÄNDER PROGRAMMET. GENOM ATT DU INSTALLERAR, FRAMSTÄLLER EXEMPLAR AV, LADDAR NED, HAR TILLGÅNG TILL ELLER PÅ ANNAT SÄTT ANVÄNDER PROGRAMVARAN, ACCEPTERAR DU NEDANSTÅENDE LICENSVILLKOR OCH DETTA LICENSAVTAL BLIR DÄRIGENOM BINDANDE. OM DU INTE ACCEPTERAR NÅGOT VILLKOR RETURNERAR DU PROGRAMMET TILL DET FÖRETAG DÄR DU FICK DET MOT FULL ERSÄTTNING FÖR LICENSAVGIFTEN OCH ÅTERGÅNG AV KÖPET.Detta slutanvändaravtal (\"Avtalet\") är ett bindande avtal mellan slutanvändaren (\"Licenstagaren\") och Example Software AB (\"Ägaren\"). Avtalet reglerar installation och bruk av mjukvara identifierad ovan och inkluderar därmed programvara och eventuellt tillhörande medier, skriftligt material och \"online-\" eller elektronisk dokumentation (\"Programvaran\"). Programvaran omfattar även eventuella uppdateringar och tillägg till den ursprungliga Programvaran som tillhandahållits av Ägaren.Programvaran kan anpassas och vidareutvecklas. Sådan vidareutveckling skall bara göras av en av Ägaren auktoriserad utvecklare. Sådan utvecklare benämns i detta avtal \"Licensgivare\". Vidareutveckling och anpassning som tillhandahålls tillsammans med eller i anslutning till Programvaran skall regleras i särskilt avtal.Licenstagarens rättigheter och skyldigheter specificeras nedan och omfattar endast installation och användning av Programvaran enligt detta Avtal. Programvaran säljs inte, den licensieras. Äganderätten och samtliga ej uttryckligen upplåtna rättigheter till Programvaran kvarstår hos Ägaren. Programvaran skyddas av upphovsrättslagstiftning och internationella upphovsrättskonventioner samt andra immaterialrättsliga lagar och konventioner\n\n1.LICENSENS OMFATTNING \n\nDenna licens ger Licenstagaren rätt att - installera, använda, ha tillgång till, visa, köra eller på annat sätt interaktivt arbeta med ett exemplar av Programvaran, på en enskild dator, nätverksserver eller arbetsstation.För det fall att Programvaran tillhandahållits utan att vara fixerad till ett media, får Licenstagaren skapa en säkerhetskopia för arkiveringsändamål. Ägaren förbehåller sig samtliga rättigheter som inte uttryckligen beviljas.Programvaran kan anpassas och vidareutvecklas av en av Ägaren auktoriseradutvecklare. Sådan utvecklare benämns i detta avtal \"Licensgivare\". Ansvar och rättigheter vid vidareutveckling och anpassning av Programvaran skall regleras i särskilt avtal mellan Licenstagare och Licensgivare. I händelse av att sådant avtal ej träffats eller kommit till stånd, gäller att Licenstagaren endast har rätt att installera och använda en sådan utveckling i enlighet med detta avtal.2.KORT BESKRIVNING AV RÄTTIGHETER + BEGRÄNSNINGAR- Licenstagaren får ej hyra ut, leasa ut, låna ut, distribuera, återförsälja, vidareförsälja eller annars tillhandahålla Programvaran till annan mot eller utan ersättning annat än som en del av en fullständig överlåtelse av Programvaran.- Licenstagaren har inte, förutom vad som är uttryckligen tillåtet enligt lag, rätt att förändra, dekompilera eller på annat sätt utnyttja koden till Programvaran. Den första Licenstagaren av Programvaran har rätt att endast en gång göra en permanent överlåtelse av detta Avtal och denna Programvara direkt till en slutanvändare. Denna överlåtelse måste innehålla hela Programvaran (inklusive samtliga komponenter, media och skriftligt material, eventuella uppgraderingar) och köparen måste uttryckligen och skriftligen acceptera detta Avtal. Programvaran kan innehålla teknologi som gör det möjligt att dela applikationer mellan två eller fler datorer, även om applikationen endast är installerad på en av datorerna. Licenstagaren har rätt att använda denna teknologi, i enlighet med licens, tillsammans med Ägarens och Microsofts applikationsprodukter för flerpartskonferenser. 3.UPPSÄGNINGDetta Avtal gäller tills det att det sägs upp. Licenstagaren kan säga upp Avtalet när som helst. Avtalet upphör automatiskt att gälla, utan underrättelse, om Licenstagaren bryter mot något av villkoren i detta Avtal. I båda fall måste Licenstagaren förstöra samtliga exemplar av Programvaran och samtliga dess komponenter. 4.UPPHOVSRÄTT & IMMATERIALRÄTTÄgande-, varumärkes- och upphovsrättigheter till Programvaran  (inklusive, men utan begränsning till, avbilder, animationer, text och tillbehörsprogram (\"applets\") som inarbetats i Programvaran), medföljande skriftligt material och eventuella exemplar av  Programvaran, tillkommer Ägaren. Äganderätten och immaterialrättigheterna till det innehåll som Licenstagaren kan få tillgång till genom användning av Programvaran, tillkommer respektive ägare av innehållet och kan vara skyddat av upphovsrättslig lagstiftning eller andra immaterialrättsliga lagar och konventioner. Detta Avtal beviljar Licenstagaren inte några rättigheter att använda sådant innehåll.5.ANMÄRKNING OM SÄKERHETVid användning av Internet bör Licenstagaren särskilt uppmärksamma säkerhetsaspekterna. Säkerhetshål kan finnas eller upptäckas i standardprogram. Detta är särskilt vanligt i marknadsdominerande applikationer och plattformar. Ägaren och Licensgivaren uppmanar därför Licenstagaren att noga följa upp och bevaka utvecklingen på området, för att kunna förebygga och säkerställa säkerheten vid användning av Programvaran.Små fel eller misstag vid konfigurering och/eller installation kan förorsaka eller resultera i säkerhetsproblem.INTE UNDER NÅGRA OMSTÄNDIGHETER, INKLUSIVE OAKTSAMHET, SKALL ÄGARE ELLER LICENSGIVARE ANSES ERSÄTTNINGSSKYLDIGA FÖR DIREKTA ELLER INDIREKTA SKADOR SOM FÖLJER FRÅN ANVÄNDANDE ELLER OFÖRMÅGA ATT KUNNA ANVÄNDA PROGRAMVARAN. DETTA GÄLLER ÄVEN OM ÄGAREN ELLER LICENSGIVAREN SKULLE HA INFORMERATS OM MÖJLIGHETEN TILL SÅDANA SAMBAND. Denna fördelning av risken reflekteras i priset för licensen. Inte i något fall ska ersättning kunna överstiga kostnaden för Programvaran.6.BEGRÄNSAD GARANTI Licenstagaren åtar sig att innan installation och användning av Programvaran genomföra kontroll av funktionalitet, prestanda och kvalitet. Fel och brister kan inte uteslutas i Programvaran, och Licenstagaren är införstådd med att all installationoch användning  sker på Licenstagarens risk. ÄGARE OCH LICENSGIVARE ÅTAR SIG INGA DIREKTA ELLER INDIREKTA GARANTIÅTAGANDEN BETRÄFFANDE SÄLJBARHET ELLER LÄMPLIGHET FÖR SÄRSKILDA ÄNDAMÅL. SKULLE PROGRAMVARAN VISA SIG HA DEFEKTER MÅSTE LICENSTAGAREN STÅ FÖR HELA KOSTNADEN FÖR NÖDVÄNDIG SERVICE, REPARATION OCH  KORRIGERING. ÄGARE, LICENSGIVARE, DISTRIBUTÖR OCH ÅTERFÖRSÄLJARE GARANTERAR DÄRMED INTE ATT PROGRAMVARAN KOMMER ATT SVARA UPP MOT LICENSTAGARENS ÖNSKEMÅL, ELLER ATT DET KOMMER ATTFUNGERA UTAN AVBROTT, SÄKERT ELLER FELFRITT ELLER ATT BRISTER KOMMERATT KORRIGERAS.Förtydligande: EPiServer installeras tillsammans med programvaror från Microsoft. ElektroPosts begränsade garanti motsvarar därför de garantier Microsoft har för sina programvaror.7.BEGRÄNSAD SKADESTÅNDSSKYLDIGHETINTE UNDER NÅGRA OMSTÄNDIGHETER SKALL ÄGARE, LICENSGIVARE ELLER LEVERANTÖR BLI ELLER ANSES ERSÄTTNINGSSKYLDIGA FÖR SKADOR, INKLUSIVE DIREKTA OCH INDIREKTA UTGIFTER, FÖRLORAD INTÄKT, KAPITALFÖRLUST ELLER ANDRA SKADOR SOM HAR UPPSTÅTT VID ANVÄNDNING AV ELLER OFÖRMÅGA ATT ANVÄNDA PROGRAMVARAN. Denna allokering av risk reflekteras i priset för licensen att använda Programvaran. Inte i något fall skall ersättningen kunna överstiga kostnaden för denna licens.8.SUPPORTIngen support, uppgraderingar eller uppdateringar tillhandahålls under detta avtal. Support av Programvaran tillhandahålls inte av Ägaren, eller bolag ingående eller relaterade till Ägaren. Licenstagaren hänvisas till dokumentation och till Licensgivarens support.9.LAGVAL + TVISTELÖSNINGTvist avseende giltighet, tolkning, tillämplighet eller tillämpning av detta avtal samt därur härflytande rättsförhållanden skall slutligt avgöras enligt förenklat skiljeförfarande. Skiljeförfarandet skall äga rum i Sverige. Vid tolkning av detta avtal skall svensk lag tillämpas. 10.ÖVRIGTDetta Avtal konstituerar hela avtalet och alla överenskommelser mellan parterna samt ersätter alla tidigare förhandlingar, åtaganden och skrivelser i anslutning därtill.Ändringar eller tillägg till detta avtal skall för att vara gällande mellan parterna ske i skriftlig form.Om Licenstagaren har frågor om detta Avtal eller i övrigt önskar kontakt med Ägaren ombeds denne kontakta Example Software AB/ Exempelvägen 1/ 000 00 Exempelstad/ Sweden, phone +46 (0)00 00 00 00, fax +46 (0)00 00 00 01, mailto:support@vendor.example."]; }
		}

		public string LicenseFileMessage
		{
			// Empty-string fallback, so the result is never null when the key is missing.
			get{ return Values["LicenseFileMessage",""]; }
		}

		/// <summary>
		/// The stored key is InstallSettings_AllowCreateNewWebSite, which differs from the property
		/// name. The same bool.Parse rules as InstallSettings_PromptForLicenseFile apply.
		/// </summary>
		public bool AllowCreateNewWebSite
		{
			get{ return bool.Parse(Values["InstallSettings_AllowCreateNewWebSite","false"]); }
		}


		/// <summary>
		/// Must stay public and parameterless because XmlSerializer needs it. Members start at
		/// their defaults, and the lists appear lazily on first read.
		/// </summary>
		public InstallationConfiguration()
		{
		}
		
		
		/// <summary>
		/// Returns null, not an empty configuration, when the file does not exist, so callers must
		/// test the result. Malformed XML makes Deserialize throw InvalidOperationException, which
		/// reaches the caller after the stream has been closed.
		/// </summary>
		public static InstallationConfiguration LoadConfiguration( string path )
		{
			// Built before the existence check. The XmlSerializer constructor inspects the type,
			// so a member that cannot be serialized fails here even when the file is missing.
			XmlSerializer xmlSerializer = new XmlSerializer( typeof(InstallationConfiguration) );

			InstallationConfiguration ic = null;
			if ( File.Exists( path ) )
			{
				FileStream fileStreamIn = null;
				try
				{
					// Opened read-only. The finally block closes the stream whether
					// deserialization succeeds or throws.
					fileStreamIn = new FileStream( path, FileMode.Open, FileAccess.Read );
					ic = (InstallationConfiguration)xmlSerializer.Deserialize( fileStreamIn );
				}
				finally
				{
					if ( fileStreamIn != null )
					{
						fileStreamIn.Close();
					}
				}
			}

			return ic;
		}


		/// <summary>
		/// FileMode.Create truncates or creates the file at path. Only the public read/write
		/// members are written; the lookup properties and their fallbacks never reach the file
		/// unless a value was put into Values.
		/// </summary>
		public void SaveConfiguration( string path )
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer( typeof(InstallationConfiguration) );
				FileStream fileStreamOut = null;
				try
				{
					// If this or Serialize throws, the finally block still closes any stream that
					// was opened before the exception leaves.
					fileStreamOut = new FileStream( path, FileMode.Create, FileAccess.Write );
					xmlSerializer.Serialize( fileStreamOut, this );
				}
				finally
				{
					if ( fileStreamOut != null ) { fileStreamOut.Close(); }
				}
			}
			catch( Exception ex )
			{
				string dummy = ex.Message;
				// A bare throw rethrows the same exception with its original stack trace, so
				// callers see the file-system or serializer error unchanged.
				throw;
			}
		}
	}
}
