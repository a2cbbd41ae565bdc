// Stand-in for WebSupergoo ImageGlue 6 (not the real product): the members of ImageGlue 6's Graphic that 007's and
// 008's ConvertImageUtil and 007's ImageConverter call: SetFile to read a graphic, its Format, its images
// (this[index]: size, depth, resolution, color space and profile), its Exif/TIFF tags (Exif[name].Value, or all of
// them in turn) and its IPTC information, which can be changed and embedded into a JPEG file.
// Images are numbered from 0, as in ImageGlue 6.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using WebSupergoo.Drawing;

namespace WebSupergoo.ImageGlue6
{
	public class Graphic
	{
		private Picture mPicture;
		private GraphicIPTC mIPTC = new GraphicIPTC(new List<IptcField>());

		/// <summary>Reads the graphic: all its images, and the IPTC information of a JPEG.</summary>
		public void SetFile(string thePath)
		{
			mPicture = Picture.Read(File.ReadAllBytes(thePath), true, true);
			mIPTC = new GraphicIPTC(mPicture.Iptc);
		}

		/// <summary>JPEG, PNG, GIF, TIFF or BMP; empty if the file is no graphic known here.</summary>
		public string Format { get { return mPicture == null ? "" : mPicture.Headers.Format; } }

		/// <summary>Whether the images can be drawn on a canvas.</summary>
		public bool Drawable { get { return mPicture != null && mPicture.Drawable; } }

		/// <summary>The number of images (pages or frames).</summary>
		public int Count { get { return mPicture == null ? 0 : mPicture.Frames.Count; } }

		public GraphicImage this[int theIndex]
		{
			get { return new GraphicImage(mPicture.Frames[theIndex]); }
		}

		public ExifFields Exif { get { return new ExifFields(mPicture); } }

		public GraphicIPTC IPTC { get { return mIPTC; } }
	}

	public class GraphicImage
	{
		private PictureFrame mFrame;

		internal GraphicImage(PictureFrame theFrame)
		{
			mFrame = theFrame;
		}

		public int Width { get { return mFrame.Width; } }
		public int Height { get { return mFrame.Height; } }

		/// <summary>2, 16, 256, thousands or millions (of colors).</summary>
		public string Depth { get { return mFrame.Depth; } }

		/// <summary>Dots per inch.</summary>
		public int Resolution { get { return mFrame.Resolution; } }

		/// <summary>RGB, Gray or CMYK.</summary>
		public string ColorSpace { get { return mFrame.ColorSpace; } }

		/// <summary>Whether the image has an embedded ICC color profile.</summary>
		public bool ColorProfile { get { return mFrame.ColorProfile; } }
	}

	/// <summary>The TIFF and Exif tags of a graphic by name (TIFF files' own tags, or a JPEG's Exif segment).</summary>
	public class ExifFields : IEnumerable
	{
		private static readonly string[] Names = new string[] {"ImageWidth", "256", "ImageLength", "257", "BitsPerSample", "258",
			"Compression", "259", "PhotometricInterpretation", "262", "ImageDescription", "270", "Make", "271", "Model", "272",
			"Orientation", "274", "SamplesPerPixel", "277", "XResolution", "282", "YResolution", "283", "ResolutionUnit", "296",
			"Software", "305", "DateTime", "306", "Artist", "315", "Copyright", "33432", "ExposureTime", "33434", "FNumber", "33437",
			"ISOSpeedRatings", "34855", "DateTimeOriginal", "36867", "DateTimeDigitized", "36868", "Flash", "37385",
			"FocalLength", "37386", "PixelXDimension", "40962", "PixelYDimension", "40963"};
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
				return new ExifField(theName, value);
			}
		}

		/// <summary>The named fields that the graphic has, in the order of their tags.</summary>
		public IEnumerator GetEnumerator()
		{
			List<ExifField> fields = new List<ExifField>();
			for (int i = 0; mPicture != null && i < Names.Length; i += 2) {
				object value;
				if (mPicture.Headers.Tags.TryGetValue(int.Parse(Names[i + 1]), out value)) fields.Add(new ExifField(Names[i], value));
			}
			return fields.GetEnumerator();
		}
	}

	public class ExifField
	{
		private string mName;
		private object mValue;

		internal ExifField(string theName, object theValue)
		{
			mName = theName;
			mValue = theValue;
		}

		public string Name { get { return mName; } }

		/// <summary>A string, an int or a double (rationals), or an array of them; null if the graphic lacks the field.</summary>
		public object Value { get { return mValue; } }
	}

	/// <summary>The IPTC information of a graphic (the application record), which can be changed and embedded into a JPEG.</summary>
	public class GraphicIPTC : IEnumerable
	{
		private List<IptcField> mFields;

		internal GraphicIPTC(List<IptcField> theFields)
		{
			mFields = theFields;
		}

		public int Count { get { return mFields.Count; } }

		public IEnumerator GetEnumerator()
		{
			List<IPTCItem> items = new List<IPTCItem>();
			foreach (IptcField field in mFields) items.Add(new IPTCItem(field));
			return items.GetEnumerator();
		}

		/// <summary>Adds an item of the field, named as ImageGlue names it ("Caption") or by number ("2:120").</summary>
		public IPTCItem Add(string theField)
		{
			int dataSet = Iptc.DataSetOf(theField);
			if (dataSet < 0 || dataSet > 255) throw new ArgumentException("Unknown IPTC field '" + theField + "'.");
			IptcField field = new IptcField();
			field.DataSet = dataSet;
			mFields.Add(field);
			return new IPTCItem(field);
		}

		/// <summary>Removes every item of the field.</summary>
		public void Delete(string theField)
		{
			int dataSet = Iptc.DataSetOf(theField);
			mFields.RemoveAll(delegate(IptcField f) { return f.DataSet == dataSet; });
		}

		/// <summary>Rewrites the JPEG file with this IPTC information in place of its own.</summary>
		public void Embed(string thePath)
		{
			File.WriteAllBytes(thePath, Iptc.Embed(File.ReadAllBytes(thePath), mFields));
		}
	}

	public class IPTCItem
	{
		private IptcField mField;

		internal IPTCItem(IptcField theField)
		{
			mField = theField;
		}

		public string Name { get { return Iptc.NameOf(mField.DataSet); } }
		public string Text { get { return mField.Text; } set { mField.Text = value; } }
	}
}
