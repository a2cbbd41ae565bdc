// Stand-in for WebSupergoo ImageGlue 6 (not the real product): the members of ImageGlue 6's Graphic that 007's and
// 008's ConvertImageUtil call (Format, Exif[name].Value, this[index].ColorSpace), and SetFile to read a graphic.
// Images are numbered from 0, as in ImageGlue 6.
using System;
using System.Collections.Generic;
using System.IO;
using WebSupergoo.Drawing;

namespace WebSupergoo.ImageGlue6
{
	public class Graphic
	{
		private Picture mPicture;

		public void SetFile(string thePath)
		{
			mPicture = Picture.Read(File.ReadAllBytes(thePath), true, false);
		}

		/// <summary>JPEG, PNG, GIF, TIFF or BMP; empty if the file is no graphic known here.</summary>
		public string Format { get { return mPicture == null ? "" : mPicture.Headers.Format; } }

		public GraphicImage this[int theIndex]
		{
			get { return new GraphicImage(mPicture.Frames[theIndex]); }
		}

		public ExifFields Exif { get { return new ExifFields(mPicture); } }
	}

	public class GraphicImage
	{
		private PictureFrame mFrame;

		internal GraphicImage(PictureFrame theFrame)
		{
			mFrame = theFrame;
		}

		/// <summary>RGB, Gray or CMYK.</summary>
		public string ColorSpace { get { return mFrame.ColorSpace; } }
	}

	/// <summary>The TIFF and Exif tags of a graphic by name (TIFF files' own tags, or a JPEG's Exif segment).</summary>
	public class ExifFields
	{
		private static readonly string[] Names = new string[] {"ImageWidth", "256", "ImageLength", "257", "BitsPerSample", "258",
			"Compression", "259", "PhotometricInterpretation", "262", "Make", "271", "Model", "272", "Orientation", "274",
			"SamplesPerPixel", "277", "XResolution", "282", "YResolution", "283", "Software", "305", "DateTime", "306",
			"Artist", "315", "Copyright", "33432", "DateTimeOriginal", "36867"};
		private Picture mPicture;

		internal ExifFields(Picture thePicture)
		{
			mPicture = thePicture;
		}

		/// <summary>The field; its Value is null when the graphic does not have it.</summary>
		public ExifField this[string theName]
		{
			get {
				object value = null;
				for (int i = 0; i < Names.Length; i += 2) {
					if (Names[i].Equals(theName, StringComparison.OrdinalIgnoreCase)) {
						mPicture.Headers.Tags.TryGetValue(int.Parse(Names[i + 1]), out value);
					}
				}
				// A file without the tag still has samples per pixel: its header's, or its pixel format's.
				if (value == null && theName.Equals("SamplesPerPixel", StringComparison.OrdinalIgnoreCase) && mPicture.Headers.Samples > 0) {
					value = mPicture.Headers.Samples;
				}
				return new ExifField(value);
			}
		}
	}

	public class ExifField
	{
		private object mValue;

		internal ExifField(object theValue)
		{
			mValue = theValue;
		}

		public object Value { get { return mValue; } }
	}
}
