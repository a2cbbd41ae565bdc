/*
 * Contract for the link dialog's plugins. PluginType decides whether a plugin competes for the
 * image value or the url value, TargetArea picks the group a target plugin belongs to, and
 * ValidateURL lets the dialog ask each plugin in turn whether it claims a link.
 */
namespace DradeRa.Edit.Beldavia.DradeRa
{
	#region BeldaviaLinkEditorPluginType

	public enum BeldaviaLinkEditorPluginType
	{
		Information = 1,
		Target = 2
	}

	#endregion

	/// <summary>
	/// Summary description for IBeldaviaLinkEditorPlugin.
	/// </summary>
	public interface IBeldaviaLinkEditorPlugin
	{
		#region Properties
		

		BeldaviaLinkEditorPluginType PluginType
		{
			get;
		}
		
		BeldaviaLinkEditorPluginTargetArea TargetArea
		{
			get;
		}

		string UniquePluginName
		{
			get;
		}
			
		string ShortDescription
		{
			get;
		}

		string DisplayValue
		{
			get;
		}

		string DisplayValueID
		{
			get;
		}

		string ControlButton
		{
			get;
		}

		string ControlButtonID
		{
			get;
		}

		string CustomScripts
		{
			get;
		}

		string InitializingScriptCalls
		{
			get;
		}

		string CustomInvisibleHTML
		{
			get;
		}

		string ValueInputID
		{
			get;
		}

		#endregion

		#region Methods

		bool ValidateURL(string url);

		#endregion
	}
}
