/*
 * Supplies the file target plugin: it reports the Target type in the File area, so the page lists
 * it among FileTargetPlugins and selects the file tab when it accepts the url, and it builds its
 * display text the same way as the information plugin.
 */
using System;
using ImageStoreNET.Classes.Data;
using DradeRa.Edit.Beldavia.DradeRa;

namespace ImageVaultLinkEditorPlugin
{
	public class LinkEditorTargetPlugin : LinkEditorPluginBase
	{
		private string _displayValue;
	    private int _dialogApplicationMode = int.MinValue;

	    /// <summary>
	    /// A public parameterless constructor is what the page's CreateInstance call needs to
	    /// create this plugin.
	    /// </summary>
	    public LinkEditorTargetPlugin()
		{
		}

	    protected override int DialogApplicationMode
	    {
	        get
	        {
	            if (_dialogApplicationMode == int.MinValue)
	            {
                    // Two flags combined with bitwise OR and cached as an int, with int.MinValue
                    // as the not-computed marker.
                    ApplicationModes2 appMode = ApplicationModes2.ImageEngine | ApplicationModes2.ImageDirect;
	                _dialogApplicationMode = (int) appMode;
	            }
	            return _dialogApplicationMode;
	        }
	    }

	    #region IBeldaviaLinkEditorPlugin implementation
		public override BeldaviaLinkEditorPluginType PluginType{get{return BeldaviaLinkEditorPluginType.Target;}}
		public override BeldaviaLinkEditorPluginTargetArea TargetArea{get{return BeldaviaLinkEditorPluginTargetArea.File;}}
		public override string UniquePluginName{get{return "ImageVaultLinkEditorTargetImagePlugin";}}
		public override string ShortDescription{get{return EPiTranslate ("ShortDescription", "ImageVault file");}}
		public override string DisplayValue
		{
			get
			{
				// Also needs ub to be non-null; when no value results, the field stays null and
				// the value is recomputed on the next read.
				if (_displayValue == null && url != null && this.ub != null)
				{
					if (this.ub.Id > 0)
					{
						try
						{
							_displayValue = this.GetAlbumAndName( this.ub.Id );
						}
						catch (Exception ex)
						{
							// A failure shows the exception message, which is then cached like a
							// normal value.
							_displayValue = ex.Message;
						}
					}
					else if (this.ub.Filename != null)
					{
						_displayValue = "[" + EPiTranslate ("DisplayValueEditedImage", "Edited image") + "]";
					}
				}
				return _displayValue;
			}
		}
		#endregion
	}
}
