// Stand-in for LEADTOOLS (not the real product): RasterCodecs.Load and Save, reading and writing images with
// System.Drawing (PNG, JPEG, GIF, BMP and TIFF).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Leadtools.Codecs
{
	public class RasterCodecs : IDisposable
	{
		public void Dispose()
		{
		}

		public RasterImage Load(string fileName)
		{
			using (FileStream stream = File.OpenRead(fileName)) {
				return Load(stream);
			}
		}

		public RasterImage Load(Stream stream)
		{
			MemoryStream data = new MemoryStream();
			byte[] buffer = new byte[65536];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) data.Write(buffer, 0, read);
			data.Position = 0;
			using (Image image = Image.FromStream(data)) {
				Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
				// A file that gives no resolution (libgdiplus reads 0 dpi) keeps the bitmap's own.
				if (image.HorizontalResolution > 0 && image.VerticalResolution > 0) bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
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

		/// <summary>
		/// Saves the image in a format. 32 bits per pixel keep the alpha channel in PNG and TIFF; 0 takes the image's
		/// own. Other depths, and formats without alpha, lay the image over white; GIF is System.Drawing's 8-bit
		/// palette. JPEG is written at quality 90.
		/// </summary>
		public void Save(RasterImage image, string fileName, RasterImageFormat format, int bitsPerPixel)
		{
			int bits = bitsPerPixel == 0 ? image.BitsPerPixel : bitsPerPixel;
			ImageFormat imageFormat;
			// Only PNG, JPEG, GIF, BMP and TIFF are written here, and any other format throws,
			// whereas LEADTOOLS has save codecs for many more formats.
			if (format == RasterImageFormat.Png) imageFormat = ImageFormat.Png;
			else if (format == RasterImageFormat.Jpeg) imageFormat = ImageFormat.Jpeg;
			else if (format == RasterImageFormat.Gif) imageFormat = ImageFormat.Gif;
			else if (format == RasterImageFormat.Bmp) imageFormat = ImageFormat.Bmp;
			else if (format == RasterImageFormat.Tif) imageFormat = ImageFormat.Tiff;
			else throw new ArgumentException("Unable to save in the format " + format + ".");

			bool alpha = bits == 32 && (format == RasterImageFormat.Png || format == RasterImageFormat.Tif);
			// Any depth other than 32 gives a 24-bit file laid over white here (GIF then becomes
			// System.Drawing's 8-bit palette). So 1, 4 or 8 bits per pixel are not honoured,
			// unlike LEADTOOLS, which converts the image to the requested depth when it saves.
			Bitmap output = new Bitmap(image.Width, image.Height, alpha ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
			using (output) {
				if (image.Bitmap.HorizontalResolution > 0 && image.Bitmap.VerticalResolution > 0) output.SetResolution(image.Bitmap.HorizontalResolution, image.Bitmap.VerticalResolution);
				using (Graphics g = Graphics.FromImage(output)) {
					if (!alpha) g.Clear(Color.White);
					g.CompositingMode = alpha ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
					g.DrawImage(image.Bitmap, new Rectangle(0, 0, image.Width, image.Height));
				}
				if (imageFormat == ImageFormat.Jpeg) {
					EncoderParameters parameters = new EncoderParameters(1);
					parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
					output.Save(fileName, EncoderFor(imageFormat), parameters);
				} else {
					output.Save(fileName, imageFormat);
				}
			}
		}

		private static ImageCodecInfo EncoderFor(ImageFormat theFormat)
		{
			foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders()) {
				if (codec.FormatID == theFormat.Guid) return codec;
			}
			throw new NotSupportedException("No encoder for " + theFormat + ".");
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
