// Stand-in for LEADTOOLS (not the real product): a System.Drawing Graphics drawing straight onto a RasterImage.
using System;
using System.Drawing;

namespace Leadtools.Drawing
{
	public class RasterImagePainter
	{
		public static RasterImageGdiPlusGraphicsContainer CreateGraphics(RasterImage image)
		{
			return new RasterImageGdiPlusGraphicsContainer(Graphics.FromImage(image.Bitmap));
		}
	}

	public class RasterImageGdiPlusGraphicsContainer : IDisposable
	{
		private Graphics mGraphics;

		internal RasterImageGdiPlusGraphicsContainer(Graphics graphics)
		{
			mGraphics = graphics;
		}

		public Graphics Graphics { get { return mGraphics; } }

		public void Dispose()
		{
			mGraphics.Dispose();
		}
	}
}
