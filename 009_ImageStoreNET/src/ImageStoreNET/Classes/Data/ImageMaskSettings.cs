/*
 * Holds one read-only set of image-mask options and turns a '|'-separated settings string into an
 * ImageMaskSettingsList of them. ParseSettings hands each segment to ParameterString and reads
 * named keys from it. It maps the text through the two enum parsers here and
 * UrlBuilder.ParseImageScopes. Values are fixed at construction and nothing here changes them
 * afterwards.
 */
using System;
using System.Drawing;
using Se.AlteTec;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Classes.Data
{
	public class ImageMaskSettings
	{
		private string _imagePath;
		private ImageScopes _imageScope;
		private ImageMaskOperations _imageMaskOperation;
		private Color _backgroundColor;
		private ImageMaskModes _imageMaskMode;

		public string ImagePath
		{
			get {return _imagePath;}
		}

		public ImageScopes ImageScope
		{
			get {return _imageScope;}
		}

		public ImageMaskOperations ImageMaskOperation
		{
			get {return _imageMaskOperation;}
		}

		public Color BackgroundColor
		{
			get {return _backgroundColor;}
		}

		public ImageMaskModes ImageMaskMode
		{
			get {return _imageMaskMode;}
		}

		public ImageMaskSettings(string imagePath, ImageScopes scope, ImageMaskOperations operation, ImageMaskModes imageMaskMode, Color backgroundColor)
		{
			_imagePath = imagePath;
			_imageScope = scope;
			_imageMaskOperation = operation;
			_imageMaskMode =imageMaskMode;
			_backgroundColor = backgroundColor;
		}

		/// <summary>
		/// Returns null, not an empty list, for null input. Every segment yields one entry, so an
		/// empty string still gives one entry. That entry has a null path, mask operation None,
		/// mode Transparent and a background named white.
		/// </summary>
		public static ImageMaskSettingsList ParseSettings(string val)
		{
			if(val == null)
			{
				return null;
			}

			string[] settings = val.Split('|');
			ImageMaskSettingsList list = new ImageMaskSettingsList();
			for(int i=0; i<settings.Length; i++)
			{
				ParameterString setting = new ParameterString(settings[i]);
				string imagePath = setting["imagepath",null];

				ImageScopes scope = UrlBuilder.ParseImageScopes(setting["scope",null]);

				ImageMaskOperations operation = ParseImageMaskOperation(setting["operation",null]);
				ImageMaskModes imageMaskMode = ParseImageMaskMode(setting["mode",null]);

				// The text is handed to Color.FromName as a color name; a missing key falls back
				// to white.
				Color backgroundColor = Color.FromName(setting["backgroundcolor","white"]);

				list.Add(new ImageMaskSettings(imagePath, scope, operation, imageMaskMode, backgroundColor));
			}

			return list;
		}

		public static ImageMaskOperations ParseImageMaskOperation(string mode)
		{
			if(mode == null)
			{
				return ImageMaskOperations.None;
			}

			// Matching ignores case and surrounding spaces, so ' Corners ' gives Corners; any
			// other text gives None, as null does.
			switch(mode.ToLower().Trim())
			{
				case "corners":
					return ImageMaskOperations.Corners;

				case "default":
					return ImageMaskOperations.Default;

				default:
					return ImageMaskOperations.None;
			}
		}

		public static ImageMaskModes ParseImageMaskMode(string mode)
		{
			if(mode == null)
			{
				return ImageMaskModes.Transparent;
			}

			// Only 'alpha', in any case, selects Alpha; everything else, null included, gives
			// Transparent.
			switch(mode.ToLower().Trim())
			{
				case "alpha":
					return ImageMaskModes.Alpha;

				default:
					return ImageMaskModes.Transparent;
			}
		}
	}
}
