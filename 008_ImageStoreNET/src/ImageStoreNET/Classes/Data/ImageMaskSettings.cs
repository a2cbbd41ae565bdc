/*
 * Describes one image mask overlay and parses a list of them from a text value. ParseSettings
 * splits the value on '|' and reads each segment as a ParameterString. It maps the segment's keys
 * through the two small parsers below and UrlBuilder.ParseImageScopes, then collects one
 * ImageMaskSettings per segment. Instances are read-only apart from opacity.
 */
using System;
using System.Drawing;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;
using Se.AlteTec;
using log4net;

namespace ImageStoreNET.Classes.Data
{
	public class ImageMaskSettings
	{
		#region private fields
		private string _imagePath;
		private ImageScopes _imageScope;
		private ImageMaskOperations _imageMaskOperation;
		private Color _backgroundColor;
		private ImageMaskModes _imageMaskMode;
		private float _imageMaskOpacity=1; //Vlue in % 0:invisble; 1:complete copy
		#endregion

		#region public properties
		public string ImagePath { get { return _imagePath; } }
		public ImageScopes ImageScope { get { return _imageScope; } }
		public ImageMaskOperations ImageMaskOperation { get { return _imageMaskOperation; } }
		public Color BackgroundColor { get { return _backgroundColor; } }
		public ImageMaskModes ImageMaskMode { get { return _imageMaskMode; } }
		//Value in % 0:invisble; 1:complete copy
		public float ImageMaskOpacity { get { return _imageMaskOpacity; } set { _imageMaskOpacity = value; } }

		#endregion

		/// <summary>
		/// Stores every value as given. Opacity here is already the 0–1 fraction, not a percentage.
		/// </summary>
		public ImageMaskSettings(string imagePath, ImageScopes scope, ImageMaskOperations operation, ImageMaskModes imageMaskMode, Color backgroundColor, float opacity)
		{
			_imagePath = imagePath;
			_imageScope = scope;
			_imageMaskOperation = operation;
			_imageMaskMode = imageMaskMode;
			_backgroundColor = backgroundColor;
			_imageMaskOpacity=opacity;
		}

    private static readonly ILog _log = LogManager.GetLogger(typeof(ImageMaskSettings));
		/// <summary>
		/// A null value yields null rather than an empty list. Each '|'-separated segment becomes
		/// one entry, in order.
		/// </summary>
		public static ImageMaskSettingsList ParseSettings(string val)
    {

      if (val == null)
        return null;
      string[] settingsAr = val.Split(new char[] { '|' });
      ImageMaskSettingsList ret = new ImageMaskSettingsList();

      _log.Debug("ParseSettings ("+val+","+settingsAr.Length+")");      
      foreach (string sett in settingsAr)
      {
        ParameterString ps = new ParameterString(sett);
        string imagepath = ps["imagepath"];
        ImageScopes scope = UrlBuilder.ParseImageScopes(ps["scope"]);
        ImageMaskOperations masko=ParseImageMaskOperation(ps["operation"]);
        ImageMaskModes maskm = ParseImageMaskMode(ps["mode"]);
        // The colour is resolved by name, with "white" given as the fallback value.
        Color bgc = Color.FromName(ps["backgroundcolor","white"]);
        //converts the opacity-numer into an float-factor.
        float opa = (float)(int.Parse(ps["opacity","100"]) * 1.0) / 100;
        
        // opa is the percentage as a fraction: "50" gives 0.5 and the "100" fallback gives 1. A
        // non-integer opacity makes int.Parse throw FormatException, which ends the whole parse.
        _log.Debug("ParseSettings (" + imagepath + "," + scope + "," + masko + "," + maskm +","+bgc+","+opa+")");
        ret.Add(new ImageMaskSettings(imagepath,scope,masko,maskm,bgc,opa));
      }
      return ret;
    }

		/// <summary>
		/// Trims and lower-cases the text, so " Corners " maps to Corners. Null and any
		/// unrecognised text give None.
		/// </summary>
		public static ImageMaskOperations ParseImageMaskOperation(string mode)
		{
			if (mode == null)
				return ImageMaskOperations.None;
			switch (mode.Trim().ToLower())
			{
			case "corners":
				return ImageMaskOperations.Corners;
			case "default":
				return ImageMaskOperations.Default;
			default:
				return ImageMaskOperations.None;
			}
		}

		/// <summary>
		/// Only "alpha" selects Alpha, in any case and with surrounding spaces ignored. Null and
		/// everything else fall back to Transparent.
		/// </summary>
		public static ImageMaskModes ParseImageMaskMode(string mode)
		{
			if(mode == null)
				return ImageMaskModes.Transparent;
			switch (mode.Trim().ToLower())
			{
			case "alpha":
				return ImageMaskModes.Alpha;
			default:
				return ImageMaskModes.Transparent;
			}
		}
  }
}
