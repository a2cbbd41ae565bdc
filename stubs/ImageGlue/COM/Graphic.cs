// Stand-in for WebSupergoo ImageGlue 5 COM (not the real product): the graphic of the COM layer that 016's
// WebSupergoo.ImageGlue5.Graphic forwards to: the format, images and IPTC information of a graphic file, read with
// System.Drawing and from the file's own headers. Images and IPTC items are numbered from 1.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using WebSupergoo.Drawing;

namespace WebSupergoo.ImageGlue5.COM
{
	/// <summary>The creatable class of the graphic.</summary>
	public class GraphicClass : Graphic
	{
	}

	public class Graphic : IEnumerable
	{
		private Picture mPicture;
		private IGraphicIPTC mIPTC = new IGraphicIPTC(new List<IptcField>());
		private bool mReadIPTC, mReadImages;

		/// <summary>Whether SetFile and SetData read the IPTC information.</summary>
		public bool ReadIPTC { get { return mReadIPTC; } set { mReadIPTC = value; } }

		/// <summary>Whether SetFile and SetData read every image (page or frame) or the first only.</summary>
		public bool ReadImages { get { return mReadImages; } set { mReadImages = value; } }

		public int Count { get { return mPicture == null ? 0 : mPicture.Frames.Count; } }

		public IGraphicImage this[int theIndex]
		{
			get { return new IGraphicImage(mPicture.Frames[theIndex - 1]); }
		}

		public IEnumerator GetEnumerator()
		{
			List<IGraphicImage> images = new List<IGraphicImage>();
			for (int i = 1; i <= Count; i++) images.Add(this[i]);
			return images.GetEnumerator();
		}

		/// <summary>JPEG, PNG, GIF, TIFF or BMP; empty if the data is no graphic known here.</summary>
		public string Format { get { return mPicture == null ? "" : mPicture.Headers.Format; } }

		public bool Drawable { get { return mPicture != null && mPicture.Drawable; } }

		public IGraphicIPTC IPTC { get { return mIPTC; } }

		public void Clear()
		{
			mPicture = null;
			mIPTC = new IGraphicIPTC(new List<IptcField>());
		}

		public void SetFile(string thePath)
		{
			Set(File.ReadAllBytes(thePath));
		}

		public void SetData(object theData, string theType)
		{
			Set((byte[])theData);
		}

		private void Set(byte[] theData)
		{
			mPicture = Picture.Read(theData, mReadImages, mReadIPTC);
			mIPTC = new IGraphicIPTC(mPicture.Iptc);
		}
	}

	/// <summary>One image of a graphic.</summary>
	public class IGraphicImage
	{
		private PictureFrame mFrame;

		internal IGraphicImage(PictureFrame theFrame)
		{
			mFrame = theFrame;
		}

		public string Depth { get { return mFrame.Depth; } }
		public int Resolution { get { return mFrame.Resolution; } }
		public string ColorSpace { get { return mFrame.ColorSpace; } }
		public bool ColorProfile { get { return mFrame.ColorProfile; } }
		public string Rectangle { get { return "0,0," + mFrame.Width + "," + mFrame.Height; } }
		public int Width { get { return mFrame.Width; } }
		public int Height { get { return mFrame.Height; } }

		/// <summary>Length of the media in seconds: still images have none.</summary>
		public double Time { get { return 0; } }
	}

	/// <summary>The IPTC information of a graphic (the application record), which can be changed and embedded into a JPEG.</summary>
	public class IGraphicIPTC : IEnumerable
	{
		private List<IptcField> mFields;

		internal IGraphicIPTC(List<IptcField> theFields)
		{
			mFields = theFields;
		}

		public int Count { get { return mFields.Count; } }

		public IIPTCItem this[int theIndex]
		{
			get { return new IIPTCItem(mFields[theIndex - 1]); }
		}

		/// <summary>The first item of the field, or null if there is none.</summary>
		public IIPTCItem this[string theField]
		{
			get {
				int dataSet = Iptc.DataSetOf(theField);
				foreach (IptcField field in mFields) {
					if (field.DataSet == dataSet) return new IIPTCItem(field);
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			List<IIPTCItem> items = new List<IIPTCItem>();
			foreach (IptcField field in mFields) items.Add(new IIPTCItem(field));
			return items.GetEnumerator();
		}

		/// <summary>Adds an item of the field, or takes the existing one if theReplace.</summary>
		public IIPTCItem Add(string theField, bool theReplace)
		{
			int dataSet = Iptc.DataSetOf(theField);
			if (dataSet < 0 || dataSet > 255) throw new ArgumentException("Unknown IPTC field '" + theField + "'.");
			if (theReplace) {
				IIPTCItem existing = this[theField];
				if (existing != null) return existing;
			}
			IptcField field = new IptcField();
			field.DataSet = dataSet;
			mFields.Add(field);
			return new IIPTCItem(field);
		}

		public void Delete(string theField)
		{
			int dataSet = Iptc.DataSetOf(theField);
			mFields.RemoveAll(delegate(IptcField f) { return f.DataSet == dataSet; });
		}

		/// <summary>
		/// Puts this IPTC information into a JPEG: given file data, returns the new data; given a path, rewrites that
		/// file and returns its path.
		/// </summary>
		public object Embed(object theImage)
		{
			byte[] data = theImage as byte[];
			if (data != null) return Iptc.Embed(data, mFields);
			string path = (string)theImage;
			File.WriteAllBytes(path, Iptc.Embed(File.ReadAllBytes(path), mFields));
			return path;
		}

		/// <summary>The text of the first item of the field, or null.</summary>
		public string Value(string theField)
		{
			IIPTCItem item = this[theField];
			return item == null ? null : item.Text;
		}

		/// <summary>The texts of all items of the field, joined by the delimiter.</summary>
		public string Values(string theField, string theDelimiter)
		{
			int dataSet = Iptc.DataSetOf(theField);
			List<string> texts = new List<string>();
			foreach (IptcField field in mFields) {
				if (field.DataSet == dataSet) texts.Add(field.Text);
			}
			return string.Join(theDelimiter, texts.ToArray());
		}
	}

	public class IIPTCItem
	{
		private IptcField mField;

		internal IIPTCItem(IptcField theField)
		{
			mField = theField;
		}

		public int DataSet { get { return mField.DataSet; } }
		public int Record { get { return 2; } }
		public string Name { get { return Iptc.NameOf(mField.DataSet); } }
		public string Text { get { return mField.Text; } set { mField.Text = value; } }
		public object Data { get { return mField.Data; } }
	}
}
