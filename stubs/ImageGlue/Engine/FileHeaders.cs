// Stand-in for WebSupergoo ImageGlue (not the real product): reads what System.Drawing does not tell from the file
// itself: the JPEG segments, TIFF and Exif tags, the samples per pixel, color space and ICC profile of JPEG, PNG and
// TIFF files, and the resolution of JPEG, PNG, BMP and TIFF files; it also writes the resolution and GIF
// transparency, which libgdiplus leaves out.
using System;
using System.Collections.Generic;
using System.Text;

namespace WebSupergoo.Drawing
{
	internal class JpegSegment
	{
		internal int Marker;
		internal int Start;      // offset of the 0xFF of the marker
		internal int DataStart;  // offset of the payload, after the length
		internal int DataLength;
	}

	internal class FileHeaders
	{
		internal string Format = "";
		internal int Samples;
		internal string ColorSpace;
		internal bool ColorProfile;
		internal double Resolution;     // dots per inch, 0 when the file does not say
		internal Dictionary<int, object> Tags = new Dictionary<int, object>();

		internal static FileHeaders Read(byte[] d)
		{
			FileHeaders h = new FileHeaders();
			if (d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8) {
				h.Format = "JPEG";
				foreach (JpegSegment s in JpegSegments(d)) {
					int m = s.Marker;
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC && s.DataLength > 5) {
						h.Samples = d[s.DataStart + 5];
						h.ColorSpace = h.Samples == 1 ? "Gray" : (h.Samples == 4 ? "CMYK" : "RGB");
					} else if (m == 0xE1 && StartsWith(d, s.DataStart, "Exif\0\0")) {
						h.Tags = ReadTiff(d, s.DataStart + 6, s.DataLength - 6);
					} else if (m == 0xE2 && StartsWith(d, s.DataStart, "ICC_PROFILE\0")) {
						h.ColorProfile = true;
					} else if (m == 0xE0 && StartsWith(d, s.DataStart, "JFIF\0") && s.DataLength >= 12 && d[s.DataStart + 7] != 0) {
						h.Resolution = U16(d, s.DataStart + 8, false) * (d[s.DataStart + 7] == 2 ? 2.54 : 1);
					}
				}
				if (h.Resolution == 0) h.Resolution = TagResolution(h.Tags);
			} else if (d.Length >= 26 && StartsWith(d, 0, "\x89PNG")) {
				h.Format = "PNG";
				int type = d[25];
				h.Samples = type == 2 ? 3 : (type == 4 ? 2 : (type == 6 ? 4 : 1));
				h.ColorSpace = type == 0 || type == 4 ? "Gray" : "RGB";
				for (int i = 8; i + 8 <= d.Length; i += 12 + (int)U32(d, i, false)) {
					if (StartsWith(d, i + 4, "iCCP")) h.ColorProfile = true;
					if (StartsWith(d, i + 4, "pHYs") && d[i + 16] == 1) h.Resolution = U32(d, i + 8, false) * 0.0254;
					if (StartsWith(d, i + 4, "IDAT")) break;
				}
			} else if (d.Length >= 8 && (StartsWith(d, 0, "II*\0") || StartsWith(d, 0, "MM\0*"))) {
				h.Format = "TIFF";
				h.Tags = ReadTiff(d, 0, d.Length);
				h.Samples = h.Tags.ContainsKey(277) ? Convert.ToInt32(h.Tags[277]) : 1;
				int photometric = h.Tags.ContainsKey(262) ? Convert.ToInt32(h.Tags[262]) : 2;
				h.ColorSpace = photometric <= 1 ? "Gray" : (photometric == 5 ? "CMYK" : "RGB");
				h.ColorProfile = h.Tags.ContainsKey(34675);
				h.Resolution = TagResolution(h.Tags);
			} else if (d.Length >= 6 && StartsWith(d, 0, "GIF8")) {
				h.Format = "GIF";
			} else if (d.Length >= 14 && StartsWith(d, 0, "BM")) {
				h.Format = "BMP";
				if (d.Length >= 46) h.Resolution = U32(d, 38, true) * 0.0254;
			}
			h.Resolution = Math.Round(h.Resolution, 2);
			return h;
		}

		private static double TagResolution(Dictionary<int, object> theTags)
		{
			if (!theTags.ContainsKey(282) || !(theTags[282] is double)) return 0;
			int unit = theTags.ContainsKey(296) ? Convert.ToInt32(theTags[296]) : 2;
			return unit == 3 ? (double)theTags[282] * 2.54 : (unit == 2 ? (double)theTags[282] : 0);
		}

		/// <summary>JPEG (JFIF), PNG (pHYs) or BMP file data with the resolution set; other data as it is.</summary>
		internal static byte[] WithResolution(byte[] d, double theHRes, double theVRes)
		{
			int h = (int)Math.Round(theHRes), v = (int)Math.Round(theVRes);
			if (d.Length >= 20 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF && d[3] == 0xE0 && StartsWith(d, 6, "JFIF\0")) {
				byte[] copy = (byte[])d.Clone();
				copy[13] = 1;
				copy[14] = (byte)(h >> 8); copy[15] = (byte)h; copy[16] = (byte)(v >> 8); copy[17] = (byte)v;
				return copy;
			}
			if (d.Length >= 46 && StartsWith(d, 0, "BM")) {
				byte[] copy = (byte[])d.Clone();
				PutU32(copy, 38, (long)Math.Round(theHRes / 0.0254), true);
				PutU32(copy, 42, (long)Math.Round(theVRes / 0.0254), true);
				return copy;
			}
			if (d.Length >= 33 && StartsWith(d, 0, "\x89PNG")) {
				// A pHYs chunk (pixels per metre) right after IHDR, in place of any other.
				System.IO.MemoryStream png = new System.IO.MemoryStream();
				png.Write(d, 0, 33);
				byte[] chunk = new byte[21];
				PutU32(chunk, 0, 9, false);
				Encoding.ASCII.GetBytes("pHYs").CopyTo(chunk, 4);
				PutU32(chunk, 8, (long)Math.Round(theHRes / 0.0254), false);
				PutU32(chunk, 12, (long)Math.Round(theVRes / 0.0254), false);
				chunk[16] = 1;
				PutU32(chunk, 17, Crc32(chunk, 4, 13), false);
				png.Write(chunk, 0, chunk.Length);
				for (int i = 33; i + 8 <= d.Length; ) {
					int next = i + 12 + (int)U32(d, i, false);
					if (next > d.Length) next = d.Length;
					if (!StartsWith(d, i + 4, "pHYs")) png.Write(d, i, next - i);
					i = next;
				}
				return png.ToArray();
			}
			return d;
		}

		/// <summary>GIF data made GIF89a with a transparent color index (libgdiplus writes none).</summary>
		internal static byte[] WithTransparentIndex(byte[] d, int theIndex)
		{
			if (d.Length < 13 || !StartsWith(d, 0, "GIF8")) return d;
			int i = 13 + ((d[10] & 0x80) != 0 ? 3 << ((d[10] & 7) + 1) : 0);
			while (i < d.Length && d[i] == 0x21) {
				i += 2;
				while (i < d.Length && d[i] != 0) i += d[i] + 1;
				i++;
			}
			if (i >= d.Length || d[i] != 0x2C) return d;
			byte[] result = new byte[d.Length + 8];
			Array.Copy(d, 0, result, 0, i);
			Encoding.ASCII.GetBytes("GIF89a").CopyTo(result, 0);
			new byte[] {0x21, 0xF9, 4, 1, 0, 0, (byte)theIndex, 0}.CopyTo(result, i);
			Array.Copy(d, i, result, i + 8, d.Length - i);
			return result;
		}

		private static long Crc32(byte[] d, int theOffset, int theLength)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = theOffset; i < theOffset + theLength; i++) {
				crc ^= d[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return crc ^ 0xFFFFFFFF;
		}

		private static void PutU32(byte[] d, int i, long theValue, bool little)
		{
			for (int k = 0; k < 4; k++) d[i + (little ? k : 3 - k)] = (byte)(theValue >> (8 * k));
		}

		internal static List<JpegSegment> JpegSegments(byte[] d)
		{
			List<JpegSegment> segments = new List<JpegSegment>();
			int i = 2;
			while (i + 4 <= d.Length && d[i] == 0xFF) {
				int marker = d[i + 1];
				if (marker == 0xFF || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8)) {
					i += marker == 0xFF ? 1 : 2;
					continue;
				}
				JpegSegment s = new JpegSegment();
				s.Marker = marker;
				s.Start = i;
				s.DataStart = i + 4;
				s.DataLength = Math.Min(((d[i + 2] << 8) | d[i + 3]) - 2, d.Length - s.DataStart);
				segments.Add(s);
				if (marker == 0xDA || s.DataLength < 0) break;
				i = s.DataStart + s.DataLength;
			}
			return segments;
		}

		/// <summary>The tags of the first image directory and its Exif directory, of TIFF data at theStart.</summary>
		internal static Dictionary<int, object> ReadTiff(byte[] d, int theStart, int theLength)
		{
			Dictionary<int, object> tags = new Dictionary<int, object>();
			if (theLength >= 8) {
				bool little = d[theStart] == (byte)'I';
				ReadDirectory(d, theStart, theLength, (int)U32(d, theStart + 4, little), little, tags, 0);
			}
			return tags;
		}

		private static void ReadDirectory(byte[] d, int theStart, int theLength, int theOffset, bool little, Dictionary<int, object> theTags, int theDepth)
		{
			int[] sizes = new int[] {0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8};
			if (theOffset < 8 || theOffset + 2 > theLength || theDepth > 1) return;
			int count = U16(d, theStart + theOffset, little);
			for (int i = 0; i < count; i++) {
				int e = theStart + theOffset + 2 + i * 12;
				if (e + 12 > theStart + theLength) break;
				int tag = U16(d, e, little), type = U16(d, e + 2, little);
				long n = U32(d, e + 4, little);
				if (type < 1 || type > 12 || n > theLength) continue;
				int bytes = (int)(sizes[type] * n);
				int at = bytes <= 4 ? e + 8 : theStart + (int)U32(d, e + 8, little);
				if (at < theStart || at + bytes > theStart + theLength) continue;
				object value;
				if (type == 2) {
					value = Encoding.ASCII.GetString(d, at, bytes).TrimEnd('\0');
				} else if (type == 3 || type == 4 || type == 8 || type == 9) {
					int[] numbers = new int[n];
					for (int k = 0; k < n; k++) numbers[k] = sizes[type] == 2 ? U16(d, at + k * 2, little) : (int)U32(d, at + k * 4, little);
					value = n == 1 ? (object)numbers[0] : numbers;
				} else if (type == 5 || type == 10) {
					double[] numbers = new double[n];
					for (int k = 0; k < n; k++) {
						long den = U32(d, at + k * 8 + 4, little);
						numbers[k] = den == 0 ? 0 : (double)U32(d, at + k * 8, little) / den;
					}
					value = n == 1 ? (object)numbers[0] : numbers;
				} else {
					byte[] raw = new byte[bytes];
					Array.Copy(d, at, raw, 0, bytes);
					value = raw;
				}
				if (tag == 34665 && value is int) {
					ReadDirectory(d, theStart, theLength, (int)value, little, theTags, theDepth + 1);
				} else {
					theTags[tag] = value;
				}
			}
		}

		internal static bool StartsWith(byte[] d, int theOffset, string theText)
		{
			if (theOffset < 0 || theOffset + theText.Length > d.Length) return false;
			for (int i = 0; i < theText.Length; i++) {
				if (d[theOffset + i] != (byte)theText[i]) return false;
			}
			return true;
		}

		internal static int U16(byte[] d, int i, bool little)
		{
			return little ? d[i] | (d[i + 1] << 8) : (d[i] << 8) | d[i + 1];
		}

		internal static long U32(byte[] d, int i, bool little)
		{
			if (i < 0 || i + 4 > d.Length) return 0;
			return little ? (uint)(d[i] | (d[i + 1] << 8) | (d[i + 2] << 16) | (d[i + 3] << 24))
				: (uint)((d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]);
		}
	}
}
