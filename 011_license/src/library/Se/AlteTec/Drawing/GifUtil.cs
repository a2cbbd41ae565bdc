using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Se.AlteTec.Drawing
{
	public class GifUtil
	{
		private GifUtil() {}

		/// <summary>
		/// True if the image can hold transparent pixels: a palette with a transparent colour, or an alpha channel.
		/// </summary>
		public static bool IsImageTransparent(Bitmap image)
		{
			if ((image.PixelFormat & PixelFormat.Indexed) != 0)
			{
				foreach (Color color in image.Palette.Entries)
				{
					if (color.A == 0)
						return true;
				}
				return false;
			}
			return Image.IsAlphaPixelFormat(image.PixelFormat) && GetFirstTransparentPoint(image).X > -1;
		}

		/// <summary>
		/// The first fully transparent pixel, row by row, or (-1, -1) if there is none.
		/// </summary>
		public static Point GetFirstTransparentPoint(Bitmap image)
		{
			return GetFirstTransparentPoint(image, new Rectangle(0, 0, image.Width, image.Height));
		}

		/// <summary>
		/// The first fully transparent pixel inside area, row by row, relative to the area's corner
		/// (as in the image cropped to area), or (-1, -1) if there is none.
		/// </summary>
		public static Point GetFirstTransparentPoint(Bitmap image, Rectangle area)
		{
			area.Intersect(new Rectangle(0, 0, image.Width, image.Height));
			for (int y = area.Top; y < area.Bottom; y++)
			{
				for (int x = area.Left; x < area.Right; x++)
				{
					if (image.GetPixel(x, y).A == 0)
						return new Point(x - area.Left, y - area.Top);
				}
			}
			return new Point(-1, -1);
		}
	}
}
