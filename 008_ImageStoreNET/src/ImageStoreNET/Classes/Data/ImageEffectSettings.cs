/*
 * Holds raw effect setting strings for unsharp mask, contrast, brightness and auto levels and
 * hands each one out parsed into a HashtableString of key=value pairs separated by "|". Null or
 * empty strings fall back to built-in defaults when read.
 */
using ImageStoreNET.Classes.Handlers;
using Se.AlteTec;

namespace ImageStoreNET.Classes.Data 
{
	/// <summary>
	/// Store information related to the effect settings.
	/// </summary>
	public class ImageEffectSettings
	{
    #region Private fields
    private string _unsharpMaskSettings = string.Empty;
    private string _autoLevelsSettings = string.Empty;
    private string _brightnessSettings = string.Empty;
    private string _contrastSettings = string.Empty;
    #endregion

    #region Constructors
    /// <summary>
    /// Argument order is unsharp mask, contrast, brightness, auto levels, which differs from the
    /// field order; null or empty values are allowed and get replaced by defaults on first read.
    /// </summary>
    public ImageEffectSettings( string unsharMask, string contrast, string brightness, string autoLevels )
    {
      _unsharpMaskSettings = unsharMask;
      _contrastSettings = contrast;
      _brightnessSettings = brightness;
      _autoLevelsSettings = autoLevels;
    }
    #endregion

    #region Constants
    /// <summary>
    /// Defaults use the same key=value|key=value form the getters parse, so this one yields Radius,
    /// Amount and Threshold entries with values 0.5, 80 and 0.
    /// </summary>
    private const string DEFAULT_UNSHARP_MASK_SETTINGS = "Radius=0.5|Amount=80|Threshold=0";
    private const string DEFAULT_CONTRAST_SETTINGS = "Amount=0";
    private const string DEFAULT_BRIGHTNESS_SETTINGS = "Amount=0";
    /// <summary>
    /// Empty, so an unset auto levels value is still empty after the default step.
    /// </summary>
    private const string DEFAULT_AUTO_LEVELS_SETTINGS = "";
    #endregion

    #region Public properties
    public HashtableString UnsharpMaskSettings
    {
      // Each read writes any default back into the field and parses the string anew.
      get
      {
        // set defaults
        if( string.IsNullOrEmpty( this._unsharpMaskSettings ) )
          this._unsharpMaskSettings = DEFAULT_UNSHARP_MASK_SETTINGS;
        
        // parse
        return HashtableString.Parse( this._unsharpMaskSettings, "=", "|" );
      }
    }

    public HashtableString AutoLevelsSettings
    {
      get
      {
        // set defaults
        if( string.IsNullOrEmpty( this._autoLevelsSettings ) )
          this._autoLevelsSettings = DEFAULT_AUTO_LEVELS_SETTINGS;
        
        // parse
        return HashtableString.Parse( this._autoLevelsSettings, "=", "|" );
      }
    }

    public HashtableString BrightnessSettings
    {
      get
      {
        // set defaults
        if( string.IsNullOrEmpty( this._brightnessSettings ) )
          this._brightnessSettings = DEFAULT_BRIGHTNESS_SETTINGS;
        
        // parse
        return HashtableString.Parse( this._brightnessSettings, "=", "|" );
      }
    }


    public HashtableString ContrastSettings
    {
      get
      {
        // set defaults
        if( string.IsNullOrEmpty( this._contrastSettings ) )
          this._contrastSettings = DEFAULT_CONTRAST_SETTINGS;
        
        // parse
        return HashtableString.Parse( this._contrastSettings, "=", "|" );
      }
    }
    #endregion
  }
}
