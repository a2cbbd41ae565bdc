// Stand-in for WebSupergoo ImageGlue (not the real product): reading graphic files and writing canvases in a file
// format, on System.Drawing. Formats written: JPEG, PNG, GIF, BMP and TIFF.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace WebSupergoo.Drawing
{
	/// <summary>What is known of one image (page or frame) of a graphic.</summary>
	internal class PictureFrame
	{
		internal int Width, Height, Resolution;
		internal string Depth, ColorSpace;
		internal bool ColorProfile;
	}

	/// <summary>A graphic read from file data: format, images, tags and IPTC.</summary>
	internal class Picture
	{
		internal FileHeaders Headers;
		internal bool Drawable;
		internal List<PictureFrame> Frames = new List<PictureFrame>();
		internal List<IptcField> Iptc = new List<IptcField>();

		/// <summary>Reads the graphic; all its images or the first only, and its IPTC if asked.</summary>
		internal static Picture Read(byte[] theData, bool theAllImages, bool theIptc)
		{
			Picture p = new Picture();
			p.Headers = FileHeaders.Read(theData);
			if (theIptc && p.Headers.Format == "JPEG") p.Iptc = WebSupergoo.Drawing.Iptc.Read(theData);
			try {
				using (MemoryStream ms = new MemoryStream(theData))
				using (Image image = Image.FromStream(ms)) {
					FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
					int count = theAllImages ? image.GetFrameCount(dimension) : 1;
					for (int i = 0; i < count; i++) {
						if (count > 1) image.SelectActiveFrame(dimension, i);
						PictureFrame f = new PictureFrame();
						f.Width = image.Width;
						f.Height = image.Height;
						f.Resolution = (int)Math.Round(ResolutionOf(p.Headers, image));
						f.Depth = DepthName(Image.GetPixelFormatSize(image.PixelFormat));
						f.ColorSpace = p.Headers.ColorSpace != null ? p.Headers.ColorSpace : ColorSpaceOf(image);
						f.ColorProfile = p.Headers.ColorProfile;
						p.Frames.Add(f);
					}
					if (p.Headers.Samples == 0) p.Headers.Samples = SamplesOf(image.PixelFormat);
					p.Drawable = true;
				}
			} catch (Exception) {
				// Not a graphic that System.Drawing can draw: its format may still be known from its header.
				p.Drawable = false;
			}
			return p;
		}

		/// <summary>The first image of the graphic as a 32-bit ARGB bitmap, keeping its resolution.</summary>
		internal static Bitmap Decode(byte[] theData)
		{
			using (MemoryStream ms = new MemoryStream(theData))
			using (Image image = Image.FromStream(ms)) {
				int maxSize = WebSupergoo.ImageGlue5.COM.Gestalt.Settings.MaxSize;
				if (maxSize > 0 && (image.Width > maxSize || image.Height > maxSize)) {
					throw new ArgumentException("The graphic is larger than the maximum size of " + maxSize + " pixels.");
				}
				Bitmap copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
				float dpi = (float)ResolutionOf(FileHeaders.Read(theData), image);
				copy.SetResolution(dpi, dpi);
				using (Graphics g = Graphics.FromImage(copy)) {
					g.CompositingMode = CompositingMode.SourceCopy;
					g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
				}
				return copy;
			}
		}

		/// <summary>
		/// The bitmap in the file format of the extension. Parameters: Quality (JPEG), HRes and VRes (dpi),
		/// alpha=true (PNG and TIFF keep transparency, otherwise it is laid over white), Transparent=x,y (GIF: the
		/// color at that point, or all transparent pixels if that one is, is saved as transparent).
		/// </summary>
		internal static byte[] Encode(Bitmap theBitmap, string theExtension, Parameters theParams)
		{
			string kind = theExtension.TrimStart('.').ToLower();
			ImageFormat format;
			if (kind == "jpg" || kind == "jpeg" || kind == "jpe") format = ImageFormat.Jpeg;
			else if (kind == "png") format = ImageFormat.Png;
			else if (kind == "gif") format = ImageFormat.Gif;
			else if (kind == "bmp") format = ImageFormat.Bmp;
			else if (kind == "tif" || kind == "tiff") format = ImageFormat.Tiff;
			else throw new ArgumentException("Unable to save in the format '" + theExtension + "'.");

			float hres = (float)theParams.Number("HRes", theBitmap.HorizontalResolution > 0 ? theBitmap.HorizontalResolution : 72);
			float vres = (float)theParams.Number("VRes", theParams.Text("HRes") != null || theBitmap.VerticalResolution <= 0 ? hres : theBitmap.VerticalResolution);
			bool alpha = theParams.Flag("alpha") && (format == ImageFormat.Png || format == ImageFormat.Tiff);
			int w = theBitmap.Width, h = theBitmap.Height;
			int[] pixels = Pixels.Get(theBitmap);
			Bitmap output;
			int clearIndex = -1;
			if (format == ImageFormat.Gif) {
				output = Indexed(pixels, w, theParams.Numbers("Transparent"), out clearIndex);
			} else if (alpha) {
				output = new Bitmap(w, h, PixelFormat.Format32bppArgb);
				Pixels.Set(output, pixels);
			} else {
				for (int i = 0; i < pixels.Length; i++) pixels[i] = Pixels.Flatten(pixels[i], Color.White);
				using (Bitmap flat = new Bitmap(w, h, PixelFormat.Format32bppArgb)) {
					Pixels.Set(flat, pixels);
					output = flat.Clone(new Rectangle(0, 0, w, h), PixelFormat.Format24bppRgb);
				}
			}
			using (output) {
				output.SetResolution(hres, vres);
				MemoryStream ms = new MemoryStream();
				if (format == ImageFormat.Jpeg) {
					EncoderParameters ep = new EncoderParameters(1);
					ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)theParams.Number("Quality", 75));
					output.Save(ms, EncoderFor(format), ep);
				} else {
					output.Save(ms, format);
				}
				if (clearIndex >= 0) return FileHeaders.WithTransparentIndex(ms.ToArray(), clearIndex);
				return FileHeaders.WithResolution(ms.ToArray(), hres, vres);
			}
		}

		/// <summary>Dots per inch: the file's own, else System.Drawing's, else 72.</summary>
		private static double ResolutionOf(FileHeaders theHeaders, Image theImage)
		{
			if (theHeaders.Resolution > 0) return theHeaders.Resolution;
			return theImage.HorizontalResolution > 0 ? theImage.HorizontalResolution : 72;
		}

		/// <summary>An 8-bit bitmap of the pixels: their own colors if 256 or fewer, else an adaptive palette.</summary>
		private static Bitmap Indexed(int[] thePixels, int theWidth, double[] theTransparent, out int theClearIndex)
		{
			int h = thePixels.Length / theWidth;
			bool[] clear = new bool[thePixels.Length];
			bool anyClear = false;
			if (theTransparent != null && theTransparent.Length >= 2) {
				int x = (int)theTransparent[0], y = (int)theTransparent[1];
				if (x >= 0 && y >= 0 && x < theWidth && y < h) {
					int key = thePixels[y * theWidth + x];
					bool keyClear = ((key >> 24) & 255) < 128;
					for (int i = 0; i < thePixels.Length; i++) {
						clear[i] = keyClear ? ((thePixels[i] >> 24) & 255) < 128 : (thePixels[i] | unchecked((int)0xFF000000)) == (key | unchecked((int)0xFF000000));
						anyClear |= clear[i];
					}
				}
			}
			List<int> opaque = new List<int>();
			for (int i = 0; i < thePixels.Length; i++) {
				if (!clear[i]) opaque.Add(Pixels.Flatten(thePixels[i], Color.White));
			}
			int[] opaqueArray = opaque.ToArray();
			int[] palette = Pixels.AdaptivePalette(opaqueArray, anyClear ? 255 : 256);
			int[] indexes = Pixels.Map(opaqueArray, Math.Max(1, opaqueArray.Length), palette, false);
			Bitmap bitmap = new Bitmap(theWidth, h, PixelFormat.Format8bppIndexed);
			ColorPalette entries = bitmap.Palette;
			for (int i = 0; i < entries.Entries.Length; i++) {
				entries.Entries[i] = i < palette.Length ? Color.FromArgb(palette[i]) : Color.Black;
			}
			int clearIndex = palette.Length;
			if (anyClear) entries.Entries[clearIndex] = Color.FromArgb(0, 255, 255, 255);
			theClearIndex = anyClear ? clearIndex : -1;
			bitmap.Palette = entries;
			byte[] row = new byte[theWidth];
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, theWidth, h), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
			try {
				int next = 0;
				for (int y = 0; y < h; y++) {
					for (int x = 0; x < theWidth; x++) {
						row[x] = (byte)(clear[y * theWidth + x] ? clearIndex : indexes[next++]);
					}
					System.Runtime.InteropServices.Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), theWidth);
				}
			} finally {
				bitmap.UnlockBits(data);
			}
			return bitmap;
		}

		private static ImageCodecInfo EncoderFor(ImageFormat theFormat)
		{
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) {
				if (codec.FormatID == theFormat.Guid) return codec;
			}
			throw new NotSupportedException("No encoder for " + theFormat + ".");
		}

		internal static string DepthName(int theBits)
		{
			if (theBits <= 1) return "2";
			if (theBits <= 4) return "16";
			if (theBits <= 8) return "256";
			if (theBits <= 16) return "thousands";
			return "millions";
		}

		private static string ColorSpaceOf(Image theImage)
		{
			ImageFlags flags = (ImageFlags)theImage.Flags;
			if ((flags & (ImageFlags.ColorSpaceCmyk | ImageFlags.ColorSpaceYcck)) != 0) return "CMYK";
			if ((flags & ImageFlags.ColorSpaceGray) != 0 || theImage.PixelFormat == PixelFormat.Format16bppGrayScale) return "Gray";
			return "RGB";
		}

		private static int SamplesOf(PixelFormat theFormat)
		{
			if ((theFormat & PixelFormat.Indexed) != 0 || theFormat == PixelFormat.Format16bppGrayScale) return 1;
			return Image.IsAlphaPixelFormat(theFormat) ? 4 : 3;
		}
	}
}
