/*
 * Supplies the image information plugin: it reports the Information type with no target area, a
 * fixed unique name and a translated description, and builds its display text lazily from the
 * inherited url and ub members.
 */
using System;
using ImageStoreNET.Classes.Data;
using DradeRa.Edit.Beldavia.DradeRa;

namespace ImageVaultLinkEditorPlugin
{
	public class LinkEditorInformationPlugin : LinkEditorPluginBase
	{
		private string _displayValue;
        /// <summary>
        /// int.MinValue marks the value as not yet computed.
        /// </summary>
        private int _dialogApplicationMode = int.MinValue;

        protected override int DialogApplicationMode
        {
            get
            {
                if (_dialogApplicationMode == int.MinValue)
                {
                    // Three flags combined with bitwise OR and cached as an int, so every read
                    // returns the same value.
                    ApplicationModes2 appMode = ApplicationModes2.OpenEditImageWindow | ApplicationModes2.ImageDirect | ApplicationModes2.ImageDirectEditOnly;
                    
                    _dialogApplicationMode = (int) appMode;
                }
                return _dialogApplicationMode;
            }
        }

        #region IBeldaviaLinkEditorPlugin implementation
		public override BeldaviaLinkEditorPluginType PluginType{get{return BeldaviaLinkEditorPluginType.Information;}}
		public override BeldaviaLinkEditorPluginTargetArea TargetArea{get{return BeldaviaLinkEditorPluginTargetArea.None;}}
		/// <summary>
		/// Page_Load prefixes this with "linkRadio" to form the radio-button id when this plugin
		/// accepts an image.
		/// </summary>
		public override string UniquePluginName{get{return "ImageVaultLinkEditorInformationImagePlugin";}}
		public override string ShortDescription{get{return EPiTranslate("InformationPlugin/ShortDescription", "ImageVault Image");}}
		
		public override string DisplayValue
		{
			get
			{
				// Computed only when url is set and cached once non-null; if ub.Id is not positive
				// and ub.Filename is null, the result stays null and is recomputed on the next
				// read.
				if (_displayValue == null && url != null)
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
