// Stand-in for LEADTOOLS (not the real product): the image processing commands that 001's effects run (crop, size,
// alpha blend, feather alpha blend, grey scale), on System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Leadtools.ImageProcessing
{
	public abstract class RasterCommand
	{
		public abstract void Run(RasterImage image);
	}

	/// <summary>Cuts the image down to a rectangle.</summary>
	public class CropCommand : RasterCommand
	{
		private LeadRect mRect;

		public CropCommand(LeadRect rect)
		{
			mRect = rect;
		}

		public override void Run(RasterImage image)
		{
			Rectangle r = Rectangle.Intersect(new Rectangle(mRect.X, mRect.Y, mRect.Width, mRect.Height), new Rectangle(0, 0, image.Width, image.Height));
			if (r.Width <= 0 || r.Height <= 0) throw new ArgumentException("The crop rectangle lies outside the image.");
			image.Bitmap = image.Bitmap.Clone(r, PixelFormat.Format32bppArgb);
		}
	}

	/// <summary>Resizes the image, bicubic or by nearest pixel.</summary>
	public class SizeCommand : RasterCommand
	{
		private int mWidth, mHeight;
		private RasterSizeFlags mFlags;

		public SizeCommand(int width, int height, RasterSizeFlags flags)
		{
			mWidth = width;
			mHeight = height;
			mFlags = flags;
		}

		public override void Run(RasterImage image)
		{
			Bitmap sized = new Bitmap(mWidth, mHeight, PixelFormat.Format32bppArgb);
			if (image.Bitmap.HorizontalResolution > 0 && image.Bitmap.VerticalResolution > 0) sized.SetResolution(image.Bitmap.HorizontalResolution, image.Bitmap.VerticalResolution);
			using (Graphics g = Graphics.FromImage(sized))
			using (ImageAttributes attributes = new ImageAttributes()) {
				g.CompositingMode = CompositingMode.SourceCopy;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.InterpolationMode = (mFlags & RasterSizeFlags.Bicubic) != 0 ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
				attributes.SetWrapMode(WrapMode.TileFlipXY);
				g.DrawImage(image.Bitmap, new Rectangle(0, 0, mWidth, mHeight), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			image.Bitmap = sized;
		}
	}
}

namespace Leadtools.ImageProcessing.Effects
{
	/// <summary>Blends a source image into a rectangle of the image with one opacity (0-255).</summary>
	public class AlphaBlendCommand : RasterCommand
	{
		private RasterImage mSource;
		private LeadPoint mSourcePoint;
		private LeadRect mDestRect;
		private int mOpacity;

		public AlphaBlendCommand(RasterImage sourceImage, LeadPoint sourcePoint, LeadRect destinationRectangle, int opacity)
		{
			mSource = sourceImage;
			mSourcePoint = sourcePoint;
			mDestRect = destinationRectangle;
			mOpacity = Math.Max(0, Math.Min(255, opacity));
		}

		public override void Run(RasterImage image)
		{
			Pixels.Blend(image, mSource, mSourcePoint, mDestRect, null, mOpacity);
		}
	}

	/// <summary>Blends a source image into a rectangle of the image, each pixel as opaque as the mask's grey level.</summary>
	public class FeatherAlphaBlendCommand : RasterCommand
	{
		private RasterImage mSource, mMask;
		private LeadPoint mSourcePoint;
		private LeadRect mDestRect;

		public FeatherAlphaBlendCommand(RasterImage sourceImage, LeadPoint sourcePoint, LeadRect destinationRectangle, RasterImage maskImage)
		{
			mSource = sourceImage;
			mSourcePoint = sourcePoint;
			mDestRect = destinationRectangle;
			mMask = maskImage;
		}

		public override void Run(RasterImage image)
		{
			Pixels.Blend(image, mSource, mSourcePoint, mDestRect, mMask, 0);
		}
	}
}

namespace Leadtools.ImageProcessing.Color
{
	/// <summary>Turns the image grey (luminance 0.299 R + 0.587 G + 0.114 B), keeping its alpha.</summary>
	public class GrayScaleExtendedCommand : RasterCommand
	{
		public override void Run(RasterImage image)
		{
			int[] pixels = Pixels.Get(image.Bitmap);
			for (int i = 0; i < pixels.Length; i++) {
				int grey = Pixels.Grey(pixels[i]);
				pixels[i] = (pixels[i] & unchecked((int)0xFF000000)) | (grey << 16) | (grey << 8) | grey;
			}
			Pixels.Set(image.Bitmap, pixels);
		}
	}
}
