// Stand-in for LEADTOOLS (not the real product): the filters that 007's ImageConverter runs for ImageVault's own
// effects (unsharp mask, Gaussian blur, contrast, brightness, auto levels), on the 32-bit pixels of a RasterImage.
// Every filter keeps the image's alpha channel.
using System;

namespace Leadtools.ImageProcessing.Effects
{
	public enum UnsharpMaskCommandColorType
	{
		None,
		Rgb
	}

	/// <summary>Blurs the image with a Gaussian of the radius in pixels (sigma half the radius).</summary>
	public class GaussianCommand : RasterCommand
	{
		private int mRadius;

		public GaussianCommand(int radius)
		{
			mRadius = radius;
		}

		public override void Run(RasterImage image)
		{
			int[] pixels = Pixels.Get(image.Bitmap);
			Pixels.Set(image.Bitmap, Blur(pixels, image.Width, image.Height, mRadius));
		}

		/// <summary>The pixels blurred, red, green and blue only, row by row and then column by column.</summary>
		internal static int[] Blur(int[] thePixels, int theWidth, int theHeight, int theRadius)
		{
			int radius = Math.Max(1, theRadius);
			double sigma = Math.Max(0.5, radius / 2.0);
			double[] kernel = new double[radius * 2 + 1];
			double sum = 0;
			for (int i = -radius; i <= radius; i++) {
				kernel[i + radius] = Math.Exp(-(i * i) / (2 * sigma * sigma));
				sum += kernel[i + radius];
			}
			for (int i = 0; i < kernel.Length; i++) kernel[i] /= sum;
			int[] across = Pass(thePixels, theWidth, theHeight, kernel, 1, 0);
			return Pass(across, theWidth, theHeight, kernel, 0, 1);
		}

		private static int[] Pass(int[] thePixels, int theWidth, int theHeight, double[] theKernel, int dx, int dy)
		{
			int radius = theKernel.Length / 2;
			int[] result = new int[thePixels.Length];
			for (int y = 0; y < theHeight; y++) {
				for (int x = 0; x < theWidth; x++) {
					double r = 0, g = 0, b = 0;
					for (int k = -radius; k <= radius; k++) {
						int sx = Math.Max(0, Math.Min(theWidth - 1, x + k * dx)), sy = Math.Max(0, Math.Min(theHeight - 1, y + k * dy));
						int p = thePixels[sy * theWidth + sx];
						double w = theKernel[k + radius];
						r += ((p >> 16) & 255) * w;
						g += ((p >> 8) & 255) * w;
						b += (p & 255) * w;
					}
					int own = thePixels[y * theWidth + x];
					result[y * theWidth + x] = (own & unchecked((int)0xFF000000)) | (Level(r) << 16) | (Level(g) << 8) | Level(b);
				}
			}
			return result;
		}

		internal static int Level(double theValue)
		{
			return theValue < 0 ? 0 : (theValue > 255 ? 255 : (int)Math.Round(theValue));
		}
	}

	/// <summary>
	/// Sharpens the image: where a color level differs from the blurred image's (Gaussian of the radius in pixels) by
	/// at least the threshold (0-255), the difference times the amount (percent) is added.
	/// </summary>
	public class UnsharpMaskCommand : RasterCommand
	{
		private int mAmount, mRadius, mThreshold;

		public UnsharpMaskCommand(int amount, int radius, int threshold, UnsharpMaskCommandColorType colorType)
		{
			mAmount = amount;
			mRadius = radius;
			mThreshold = threshold;
		}

		public override void Run(RasterImage image)
		{
			int[] pixels = Pixels.Get(image.Bitmap);
			int[] blurred = GaussianCommand.Blur(pixels, image.Width, image.Height, mRadius);
			for (int i = 0; i < pixels.Length; i++) {
				int p = pixels[i], q = blurred[i], result = p & unchecked((int)0xFF000000);
				for (int shift = 0; shift <= 16; shift += 8) {
					int own = (p >> shift) & 255, diff = own - ((q >> shift) & 255);
					int level = Math.Abs(diff) >= mThreshold ? GaussianCommand.Level(own + diff * mAmount / 100.0) : own;
					result |= level << shift;
				}
				pixels[i] = result;
			}
			Pixels.Set(image.Bitmap, pixels);
		}
	}
}

namespace Leadtools.ImageProcessing.Color
{
	/// <summary>Changes the contrast, -1000 (all grey) to 1000 (black and white); 0 leaves the image as it is.</summary>
	public class ChangeContrastCommand : RasterCommand
	{
		private int mContrast;

		public ChangeContrastCommand(int contrast)
		{
			mContrast = Math.Max(-1000, Math.Min(1000, contrast));
		}

		public override void Run(RasterImage image)
		{
			double factor = mContrast >= 0 ? 1000.0 / Math.Max(1, 1000 - mContrast) : (1000.0 + mContrast) / 1000.0;
			int[] table = new int[256];
			for (int i = 0; i < 256; i++) table[i] = Leadtools.ImageProcessing.Effects.GaussianCommand.Level(128 + (i - 128) * factor);
			Levels.Map(image, table, table, table);
		}
	}

	/// <summary>Changes the brightness, -1000 (black) to 1000 (white); 0 leaves the image as it is.</summary>
	public class ChangeIntensityCommand : RasterCommand
	{
		private int mBrightness;

		public ChangeIntensityCommand(int brightness)
		{
			mBrightness = Math.Max(-1000, Math.Min(1000, brightness));
		}

		public override void Run(RasterImage image)
		{
			int[] table = new int[256];
			for (int i = 0; i < 256; i++) table[i] = Leadtools.ImageProcessing.Effects.GaussianCommand.Level(i + mBrightness * 255 / 1000.0);
			Levels.Map(image, table, table, table);
		}
	}

	/// <summary>Stretches each of red, green and blue from its darkest to its lightest level onto 0-255.</summary>
	public class AutoColorLevelCommand : RasterCommand
	{
		public override void Run(RasterImage image)
		{
			int[] pixels = Pixels.Get(image.Bitmap);
			int[] low = new int[] {255, 255, 255}, high = new int[] {0, 0, 0};
			foreach (int p in pixels) {
				if (((p >> 24) & 255) == 0) continue;
				for (int c = 0; c < 3; c++) {
					int level = (p >> (16 - c * 8)) & 255;
					low[c] = Math.Min(low[c], level);
					high[c] = Math.Max(high[c], level);
				}
			}
			int[][] tables = new int[3][];
			for (int c = 0; c < 3; c++) {
				tables[c] = new int[256];
				for (int i = 0; i < 256; i++) {
					tables[c][i] = high[c] > low[c] ? Leadtools.ImageProcessing.Effects.GaussianCommand.Level((i - low[c]) * 255.0 / (high[c] - low[c])) : i;
				}
			}
			Levels.Map(image, tables[0], tables[1], tables[2]);
		}
	}

	internal class Levels
	{
		/// <summary>Maps the red, green and blue levels of every pixel through the tables.</summary>
		internal static void Map(RasterImage theImage, int[] theRed, int[] theGreen, int[] theBlue)
		{
			int[] pixels = Pixels.Get(theImage.Bitmap);
			for (int i = 0; i < pixels.Length; i++) {
				int p = pixels[i];
				pixels[i] = (p & unchecked((int)0xFF000000)) | (theRed[(p >> 16) & 255] << 16) | (theGreen[(p >> 8) & 255] << 8) | theBlue[p & 255];
			}
			Pixels.Set(theImage.Bitmap, pixels);
		}
	}
}
