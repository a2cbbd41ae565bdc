// Stand-in for LEADTOOLS (not the real product): RasterCodecs.Load, reading an image with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Leadtools.Codecs
{
	public class RasterCodecs
	{
		public RasterImage Load(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			byte[] buffer = new byte[65536];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) data.Write(buffer, 0, read);
			data.Position = 0;
			using (Image image = Image.FromStream(data)) {
				Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
				bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
				using (Graphics g = Graphics.FromImage(bitmap)) {
					g.CompositingMode = CompositingMode.SourceCopy;
					g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height));
				}
				RasterColor[] palette = null;
				if ((image.PixelFormat & PixelFormat.Indexed) != 0) {
					Color[] entries = image.Palette.Entries;
					palette = new RasterColor[entries.Length];
					for (int i = 0; i < entries.Length; i++) palette[i].Argb = entries[i].ToArgb();
				}
				return new RasterImage(bitmap, Image.GetPixelFormatSize(image.PixelFormat), palette, FormatOf(image.RawFormat));
			}
		}

		private static RasterImageFormat FormatOf(ImageFormat theFormat)
		{
			if (theFormat.Equals(ImageFormat.Png)) return RasterImageFormat.Png;
			if (theFormat.Equals(ImageFormat.Gif)) return RasterImageFormat.Gif;
			if (theFormat.Equals(ImageFormat.Jpeg)) return RasterImageFormat.Jpeg;
			if (theFormat.Equals(ImageFormat.Bmp)) return RasterImageFormat.Bmp;
			if (theFormat.Equals(ImageFormat.Tiff)) return RasterImageFormat.Tif;
			return RasterImageFormat.Unknown;
		}
	}
}
