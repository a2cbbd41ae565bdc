// Stand-in for WebSupergoo ImageGlue (not the real product): pixel access and color reduction on System.Drawing.
// Pixels are 32-bit ARGB values, one int each, row after row.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace WebSupergoo.Drawing
{
	internal class Pixels
	{
		internal static int[] Get(Bitmap theBitmap)
		{
			int w = theBitmap.Width, h = theBitmap.Height;
			int[] pixels = new int[w * h];
			BitmapData data = theBitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try {
				for (int y = 0; y < h; y++) {
					Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), pixels, y * w, w);
				}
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
				for (int y = 0; y < h; y++) {
					Marshal.Copy(thePixels, y * w, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), w);
				}
			} finally {
				theBitmap.UnlockBits(data);
			}
		}

		/// <summary>Grey level (0-255) of a pixel, seen over white where it is transparent.</summary>
		internal static int Intensity(int thePixel)
		{
			int a = (thePixel >> 24) & 255;
			int grey = (((thePixel >> 16) & 255) * 299 + ((thePixel >> 8) & 255) * 587 + (thePixel & 255) * 114) / 1000;
			return (grey * a + 255 * (255 - a)) / 255;
		}

		/// <summary>The pixel laid over a background color, made opaque.</summary>
		internal static int Flatten(int thePixel, Color theBackground)
		{
			int a = (thePixel >> 24) & 255;
			if (a == 255) return thePixel;
			int r = (((thePixel >> 16) & 255) * a + theBackground.R * (255 - a)) / 255;
			int g = (((thePixel >> 8) & 255) * a + theBackground.G * (255 - a)) / 255;
			int b = ((thePixel & 255) * a + theBackground.B * (255 - a)) / 255;
			return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
		}

		/// <summary>A palette by ImageGlue's names: WINDOWS_GRAY, GRAYSCALE (as many greys as colors), WINDOWS_PAL, SHADES, COLORS_216 or ADAPTIVE (the default).</summary>
		internal static int[] MakePalette(string theName, int theColors, int[] thePixels)
		{
			int colors = Math.Max(2, Math.Min(256, theColors));
			string name = theName == null ? "" : theName.ToUpper();
			List<int> palette = new List<int>();
			if (name == "WINDOWS_GRAY") {
				for (int i = 0; i < 16; i++) palette.Add(Rgb(i * 17, i * 17, i * 17));
			} else if (name == "GRAYSCALE") {
				for (int i = 0; i < colors; i++) palette.Add(Rgb(i * 255 / (colors - 1), i * 255 / (colors - 1), i * 255 / (colors - 1)));
			} else if (name == "WINDOWS_PAL") {
				int[] vga = new int[] {0x000000, 0x800000, 0x008000, 0x808000, 0x000080, 0x800080, 0x008080, 0xC0C0C0,
					0x808080, 0xFF0000, 0x00FF00, 0xFFFF00, 0x0000FF, 0xFF00FF, 0x00FFFF, 0xFFFFFF};
				foreach (int c in vga) palette.Add(unchecked((int)0xFF000000) | c);
			} else if (name == "SHADES" || name == "COLORS_216") {
				int levels = name == "COLORS_216" ? 6 : Math.Max(2, (int)Math.Floor(Math.Pow(colors, 1.0 / 3) + 1e-9));
				for (int r = 0; r < levels; r++)
					for (int g = 0; g < levels; g++)
						for (int b = 0; b < levels; b++)
							palette.Add(Rgb(r * 255 / (levels - 1), g * 255 / (levels - 1), b * 255 / (levels - 1)));
			} else {
				return AdaptivePalette(thePixels, colors);
			}
			return palette.ToArray();
		}

		/// <summary>The colors of the image itself when there are few enough, else the most used color cells.</summary>
		internal static int[] AdaptivePalette(int[] thePixels, int theColors)
		{
			Dictionary<int, int> exact = new Dictionary<int, int>();
			foreach (int p in thePixels) {
				exact[p | unchecked((int)0xFF000000)] = 0;
				if (exact.Count > theColors) break;
			}
			if (exact.Count <= theColors) {
				return new List<int>(exact.Keys).ToArray();
			}
			// Popularity of 5-bit color cells, each cell giving the mean of its pixels.
			long[] count = new long[32768], sumR = new long[32768], sumG = new long[32768], sumB = new long[32768];
			foreach (int p in thePixels) {
				int r = (p >> 16) & 255, g = (p >> 8) & 255, b = p & 255;
				int cell = ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3);
				count[cell]++; sumR[cell] += r; sumG[cell] += g; sumB[cell] += b;
			}
			List<int> cells = new List<int>();
			for (int i = 0; i < count.Length; i++) if (count[i] > 0) cells.Add(i);
			cells.Sort(delegate(int x, int y) { return count[y].CompareTo(count[x]); });
			int[] palette = new int[Math.Min(theColors, cells.Count)];
			for (int i = 0; i < palette.Length; i++) {
				int c = cells[i];
				palette[i] = Rgb((int)(sumR[c] / count[c]), (int)(sumG[c] / count[c]), (int)(sumB[c] / count[c]));
			}
			return palette;
		}

		/// <summary>Index into the palette for each pixel (nearest color), with Floyd-Steinberg dithering if asked.</summary>
		internal static int[] Map(int[] thePixels, int theWidth, int[] thePalette, bool theDither)
		{
			int[] indexes = new int[thePixels.Length];
			int[] err = new int[(theWidth + 2) * 3 * 2];
			Dictionary<int, int> cache = new Dictionary<int, int>();
			int h = thePixels.Length / Math.Max(1, theWidth);
			for (int y = 0; y < h; y++) {
				int cur = (y & 1) * (theWidth + 2) * 3, next = ((y + 1) & 1) * (theWidth + 2) * 3;
				Array.Clear(err, next, (theWidth + 2) * 3);
				for (int x = 0; x < theWidth; x++) {
					int p = thePixels[y * theWidth + x];
					int r = (p >> 16) & 255, g = (p >> 8) & 255, b = p & 255;
					if (theDither) {
						int e = cur + (x + 1) * 3;
						r = Clamp(r + err[e] / 16); g = Clamp(g + err[e + 1] / 16); b = Clamp(b + err[e + 2] / 16);
					}
					int key = (r << 16) | (g << 8) | b, index;
					if (!cache.TryGetValue(key, out index)) {
						index = Nearest(thePalette, r, g, b);
						cache[key] = index;
					}
					indexes[y * theWidth + x] = index;
					if (theDither) {
						int q = thePalette[index];
						int[] d = new int[] {r - ((q >> 16) & 255), g - ((q >> 8) & 255), b - (q & 255)};
						for (int c = 0; c < 3; c++) {
							err[cur + (x + 2) * 3 + c] += d[c] * 7;
							err[next + x * 3 + c] += d[c] * 3;
							err[next + (x + 1) * 3 + c] += d[c] * 5;
							err[next + (x + 2) * 3 + c] += d[c];
						}
					}
				}
			}
			return indexes;
		}

		internal static int Nearest(int[] thePalette, int r, int g, int b)
		{
			int best = 0, bestDistance = int.MaxValue;
			for (int i = 0; i < thePalette.Length; i++) {
				int q = thePalette[i];
				int dr = r - ((q >> 16) & 255), dg = g - ((q >> 8) & 255), db = b - (q & 255);
				int distance = dr * dr * 3 + dg * dg * 4 + db * db * 2;
				if (distance < bestDistance) {
					best = i;
					bestDistance = distance;
				}
			}
			return best;
		}

		internal static int Rgb(int r, int g, int b)
		{
			return unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
		}

		private static int Clamp(int theValue)
		{
			return theValue < 0 ? 0 : (theValue > 255 ? 255 : theValue);
		}
	}
}
