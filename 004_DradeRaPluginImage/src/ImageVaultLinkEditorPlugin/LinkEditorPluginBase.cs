using System;
using System.Web;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.Developer;
using ImageStoreNET.Developer.Core;
using ImageStoreNET.Developer.Security;
using DradeRa.Edit.Beldavia.DradeRa;

namespace ImageVaultLinkEditorPlugin
{
	/// <summary>
	/// The base of ImageVault's plug-ins for the link editor (DradeRa). A plug-in takes a link that is an
	/// ImageVault URL, shows which file it points at, and lets the editor choose another file in the
	/// ImageVault dialog (opened with DialogApplicationMode); the chosen URL is kept in the hidden input
	/// ValueInputID, which the link editor reads when the plug-in is selected.
	/// </summary>
	public abstract class LinkEditorPluginBase : IBeldaviaLinkEditorPlugin
	{
		private const string TRANSLATE_PATH = "/BeldaviaLinkEditor/Plugins/ImageVault/";
		/// <summary>
		/// The modal dialog and the window.open fallback use the same 830 x 710 size.
		/// </summary>
		private const string DIALOG_PARAMETERS = "dialogWidth:830px;dialogHeight:710px;edge:raised;resizable:yes;scroll:no;status:no;help:no";
		private const string WINDOW_PARAMETERS = "width=830,height=710,resizable=yes,scrollbars=no";

		/// <summary>
		/// The link, when ValidateURL took it as an ImageVault URL.
		/// </summary>
		protected string url;

		/// <summary>
		/// The parsed link (file id, or the file name of an edited image).
		/// </summary>
		protected UrlBuilder ub;

		/// <summary>
		/// The ApplicationMode2 flags (ApplicationModes2) that the ImageVault dialog is opened with.
		/// </summary>
		protected abstract int DialogApplicationMode
		{
			get;
		}

		#region IBeldaviaLinkEditorPlugin implementation

		public abstract BeldaviaLinkEditorPluginType PluginType
		{
			get;
		}

		public abstract BeldaviaLinkEditorPluginTargetArea TargetArea
		{
			get;
		}

		public abstract string UniquePluginName
		{
			get;
		}

		public abstract string ShortDescription
		{
			get;
		}

		public abstract string DisplayValue
		{
			get;
		}

		public string DisplayValueID
		{
			// All element ids and script function names start with UniquePluginName, so several
			// plug-ins can share one page. The name must therefore also be a valid script
			// identifier.
			get { return UniquePluginName + "DisplayValue"; }
		}

		public string ControlButton
		{
			get
			{
				return "<input type=\"button\" id=\"" + ControlButtonID + "\" value=\"" +
					HttpUtility.HtmlAttributeEncode(EPiTranslate("SelectButton", "Select...")) +
					"\" onclick=\"" + UniquePluginName + "Open();\" />";
			}
		}

		public string ControlButtonID
		{
			get { return UniquePluginName + "Button"; }
		}

		/// <summary>
		/// Opens the ImageVault dialog and takes the file it hands back: its URL (Url), else a URL made of its ID.
		/// </summary>
		public string CustomScripts
		{
			get
			{
				string name = UniquePluginName;
				// For file 12 the dialog URL ends in
				// "Default2.aspx?ApplicationMode2=<mode>&imageId=12". Without a positive id, no
				// imageId is sent.
				string dialogUrl = DataFactory.Instance.IConfig.RootDir() + "ImageStoreNET/Edit/Default2.aspx?ApplicationMode2=" + DialogApplicationMode;
				if (ub != null && ub.Id > 0)
				{
					dialogUrl += "&imageId=" + ub.Id;
				}

				// The timestamp makes every dialog URL unique, so a cached page is not reused.
				// Only the showModalDialog branch passes a result to the callback here. In the
				// callback, an array result uses its first item, and a result with neither Url nor
				// ID changes nothing. Without Url, the stored value is
				// "<base>ImageVaultFiles/id_<ID>/".
				return @"
<script type=""text/javascript"">
function " + name + @"Open(){
	var url = '" + dialogUrl + @"&timestamp=' + (new Date()).getTime();
	if( window.showModalDialog ){
		" + name + @"Callback( window.showModalDialog( url, null, '" + DIALOG_PARAMETERS + @"' ) );
	}else{
		window.open( url, '" + name + @"Dialog', '" + WINDOW_PARAMETERS + @"' );
	}
}
function " + name + @"Callback( ret ){
	if( ret && ret.length > 0 ){
		ret = ret[ 0 ];
	}
	if( ret && ( ret.Url || ret.ID ) ){
		var url = ret.Url ? ret.Url : '" + DataFactory.Instance.ApplicationBasePath + @"ImageVaultFiles/id_' + ret.ID + '/';
		document.getElementById( '" + ValueInputID + @"' ).value = url;
		document.getElementById( '" + DisplayValueID + @"' ).value = ( ret.Title ? ret.Title : url ) + ( ret.ID ? ' [' + ret.ID + ']' : '' );
		if( window.DradeRaPluginValueChanged ){
			DradeRaPluginValueChanged( '" + name + @"' );
		}
	}
}
</script>
";
			}
		}

		public string InitializingScriptCalls
		{
			get { return string.Empty; }
		}

		public string CustomInvisibleHTML
		{
			get
			{
				// The value is HTML attribute encoded, and it is empty when no URL was accepted.
				return "<input type=\"hidden\" id=\"" + ValueInputID + "\" name=\"" + ValueInputID + "\" value=\"" +
					HttpUtility.HtmlAttributeEncode(url ?? string.Empty) + "\" />";
			}
		}

		public string ValueInputID
		{
			get { return UniquePluginName + "Value"; }
		}

		/// <summary>
		/// Takes the link when it is an ImageVault URL.
		/// </summary>
		public virtual bool ValidateURL(string url)
		{
			// A null result or an ArgumentException both mean the link is not an ImageVault URL.
			// Other exceptions propagate. On false, url and ub keep their earlier values.
			UrlBuilder builder = null;
			try
			{
				builder = UrlBuilder.ParseUrl(url);
			}
			catch (ArgumentException)
			{
			}

			if (builder == null)
			{
				return false;
			}

			this.url = url;
			this.ub = builder;
			return true;
		}

		#endregion

		protected string EPiTranslate(string key, string fallback)
		{
			return DataFactory.Instance.IConfig.Translate(TRANSLATE_PATH + key, fallback);
		}

		/// <summary>
		/// The file's album and title, and its id: "Album/Title [id]".
		/// </summary>
		protected string GetAlbumAndName(int id)
		{
			// IgnoreAccess looks the file up regardless of the current user's rights. A missing
			// file yields null. For example, file 12 "Logo" in album "Brand" gives "Brand/Logo
			// [12]".
			IVFileData file = IVDataFactory.GetFile(id, IVAccessLevel.IgnoreAccess);

			if (file == null)
			{
				return null;
			}

			return file.AlbumName + "/" + file.Title + " [" + file.Id + "]";
		}
	}
}
