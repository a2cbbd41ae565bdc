// Stand-in for LEADTOOLS (not the real product): RasterImage and the small types that 001's effects call, on a
// 32-bit System.Drawing bitmap. An alpha image is a grey image whose levels are the alpha values.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Leadtools
{
	public enum RasterImageFormat
	{
		Unknown,
		Bmp,
		Gif,
		Jpeg,
		Png,
		Tif,
		Jpeg411,
		Jpeg422,
		TifLzw,
		TifPackBits,
		TifJpeg
	}

	public enum RasterMemoryFlags
	{
		Conventional
	}

	public enum RasterByteOrder
	{
		Bgr,
		Rgb,
		Gray
	}

	public enum RasterViewPerspective
	{
		TopLeft
	}

	[Flags]
	public enum RasterSizeFlags
	{
		None = 0,
		Bicubic = 1
	}

	/// <summary>A palette entry.</summary>
	public struct RasterColor
	{
		internal int Argb;
	}

	public struct LeadPoint
	{
		internal int X, Y;

		public LeadPoint(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	public struct LeadSize
	{
		internal int Width, Height;

		public LeadSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public struct LeadRect
	{
		internal int X, Y, Width, Height;

		public LeadRect(int left, int top, int width, int height)
		{
			X = left;
			Y = top;
			Width = width;
			Height = height;
		}

		public LeadRect(LeadPoint location, LeadSize size) : this(location.X, location.Y, size.Width, size.Height)
		{
		}
	}

	public class RasterImage : IDisposable
	{
		private Bitmap mBitmap;
		private int mBitsPerPixel;
		private RasterByteOrder mOrder;
		private RasterColor[] mPalette;

		/// <summary>A new image, all pixels zero (transparent black). Images made over user memory are not supported.</summary>
		public RasterImage(RasterMemoryFlags flags, int width, int height, int bitsPerPixel, RasterByteOrder order,
			RasterViewPerspective viewPerspective, RasterColor[] palette, byte[] userData, long userDataLength)
		{
			if (userDataLength > 0) throw new NotSupportedException("Images over user data are not supported by this stand-in.");
			mBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			mBitsPerPixel = bitsPerPixel;
			mOrder = order;
			mPalette = bitsPerPixel <= 8 ? palette : null;
		}

		internal RasterImage(Bitmap bitmap, int bitsPerPixel, RasterColor[] palette, RasterImageFormat format)
		{
			mBitmap = bitmap;
			mBitsPerPixel = bitsPerPixel;
			mOrder = bitsPerPixel <= 8 && palette == null ? RasterByteOrder.Gray : RasterByteOrder.Bgr;
			mPalette = palette;
			OriginalFormat = format;
		}

		/// <summary>The pixels, always 32-bit ARGB whatever BitsPerPixel says.</summary>
		internal Bitmap Bitmap
		{
			get { return mBitmap; }
			set {
				if (mBitmap != value) mBitmap.Dispose();
				mBitmap = value;
			}
		}

		internal int BitsPerPixel { get { return mBitsPerPixel; } set { mBitsPerPixel = value; } }

		public int Width { get { return mBitmap.Width; } }
		public int Height { get { return mBitmap.Height; } }
		public RasterImageFormat OriginalFormat { get; set; }
		public RasterByteOrder Order { get { return mOrder; } }
		/// <summary>
		/// Always TopLeft in this stub; LEADTOOLS reports the image's own view perspective.
		/// </summary>
		public RasterViewPerspective ViewPerspective { get { return RasterViewPerspective.TopLeft; } }

		/// <summary>Whether the image has a transparent color.</summary>
		public bool Transparent { get; set; }

		/// <summary>The palette of an image of 8 bits or less; null for deeper images.</summary>
		public RasterColor[] GetPalette()
		{
			return mPalette == null ? null : (RasterColor[])mPalette.Clone();
		}

		public RasterImage Clone()
		{
			RasterImage copy = new RasterImage((Bitmap)mBitmap.Clone(), mBitsPerPixel, GetPalette(), OriginalFormat);
			copy.mOrder = mOrder;
			copy.Transparent = Transparent;
			return copy;
		}

		public void Dispose()
		{
			mBitmap.Dispose();
		}

		/// <summary>An 8-bit grey image of this image's alpha channel.</summary>
		public RasterImage CreateAlphaImage()
		{
			int[] pixels = Pixels.Get(mBitmap);
			for (int i = 0; i < pixels.Length; i++) {
				int a = (pixels[i] >> 24) & 255;
				pixels[i] = unchecked((int)0xFF000000) | (a << 16) | (a << 8) | a;
			}
			Bitmap alpha = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
			Pixels.Set(alpha, pixels);
			return new RasterImage(alpha, 8, null, RasterImageFormat.Unknown);
		}

		/// <summary>Sets the alpha channel from the grey levels of an image of the same size.</summary>
		public void SetAlphaImage(RasterImage alphaImage)
		{
			if (alphaImage.Width != Width || alphaImage.Height != Height) {
				throw new ArgumentException("The alpha image must have the size of the image.");
			}
			int[] pixels = Pixels.Get(mBitmap), levels = Pixels.Get(alphaImage.mBitmap);
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = (pixels[i] & 0x00FFFFFF) | (Pixels.Grey(levels[i]) << 24);
			}
			Pixels.Set(mBitmap, pixels);
			if (mBitsPerPixel < 32) mBitsPerPixel = 32;
		}
	}

	/// <summary>Pixels of 32-bit bitmaps as ARGB ints, row after row.</summary>
	internal class Pixels
	{
		internal static int[] Get(Bitmap theBitmap)
		{
			int w = theBitmap.Width, h = theBitmap.Height;
			int[] pixels = new int[w * h];
			BitmapData data = theBitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try {
				for (int y = 0; y < h; y++) Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), pixels, y * w, w);
			} finally {
				theBitmap.UnlockBits(data);
			}
			return pixels;
		}

		internal static void Set(Bitmap theBitmap, int[] thePixels)
		{
			int w = theBitmap.Width, h = theBitmap.Height;
			BitmapData data = theBitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			try {
				for (int y = 0; y < h; y++) Marshal.Copy(thePixels, y * w, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), w);
			} finally {
				theBitmap.UnlockBits(data);
			}
		}

		internal static int Grey(int thePixel)
		{
			return (((thePixel >> 16) & 255) * 299 + ((thePixel >> 8) & 255) * 587 + (thePixel & 255) * 114) / 1000;
		}

		/// <summary>
		/// Blends source pixels (from theSourcePoint on) into the destination rectangle: opacity per pixel from the
		/// mask's grey levels, or theOpacity (0-255) when there is no mask. The destination keeps its alpha.
		/// </summary>
		internal static void Blend(RasterImage theDest, RasterImage theSource, LeadPoint theSourcePoint, LeadRect theDestRect, RasterImage theMask, int theOpacity)
		{
			int[] dest = Get(theDest.Bitmap), src = Get(theSource.Bitmap);
			int[] mask = theMask != null ? Get(theMask.Bitmap) : null;
			int dw = theDest.Width, sw = theSource.Width;
			for (int y = Math.Max(0, theDestRect.Y); y < Math.Min(theDest.Height, theDestRect.Y + theDestRect.Height); y++) {
				for (int x = Math.Max(0, theDestRect.X); x < Math.Min(dw, theDestRect.X + theDestRect.Width); x++) {
					int sx = theSourcePoint.X + x - theDestRect.X, sy = theSourcePoint.Y + y - theDestRect.Y;
					if (sx < 0 || sy < 0 || sx >= sw || sy >= theSource.Height) continue;
					int s = src[sy * sw + sx];
					int o = mask != null ? (sx < theMask.Width && sy < theMask.Height ? Grey(mask[sy * theMask.Width + sx]) : 0) : theOpacity;
					int d = dest[y * dw + x];
					int r = (((d >> 16) & 255) * (255 - o) + ((s >> 16) & 255) * o) / 255;
					int g = (((d >> 8) & 255) * (255 - o) + ((s >> 8) & 255) * o) / 255;
					int b = ((d & 255) * (255 - o) + (s & 255) * o) / 255;
					dest[y * dw + x] = (d & unchecked((int)0xFF000000)) | (r << 16) | (g << 8) | b;
				}
			}
			Set(theDest.Bitmap, dest);
		}
	}
}
