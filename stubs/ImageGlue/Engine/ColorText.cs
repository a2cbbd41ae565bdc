// Stand-in for WebSupergoo ImageGlue (not the real product): ImageGlue's color strings. Read: "R G B", "R G B A" or
// "R,G,B" (0-255, or percentages with %), "#RRGGBB", "#AARRGGBB" and color names. Written as "R G B" or "R G B A".
using System;
using System.Drawing;
using System.Globalization;

namespace WebSupergoo.Drawing
{
	internal class ColorText
	{
		internal static Color Parse(string theText)
		{
			string text = theText == null ? "" : theText.Trim();
			if (text.StartsWith("#")) {
				int value = int.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				return text.Length == 7 ? Color.FromArgb(255, Color.FromArgb(value)) : Color.FromArgb(value);
			}
			if (text.Length > 0 && (char.IsDigit(text[0]) || text[0] == '.')) {
				string[] parts = text.Split(new char[] {' ', ','}, StringSplitOptions.RemoveEmptyEntries);
				int[] c = new int[] {0, 0, 0, 255};
				for (int i = 0; i < parts.Length && i < 4; i++) {
					string part = parts[i];
					bool percent = part.EndsWith("%");
					double value = double.Parse(percent ? part.TrimEnd('%') : part, NumberStyles.Float, CultureInfo.InvariantCulture);
					c[i] = Math.Max(0, Math.Min(255, (int)Math.Round(percent ? value * 2.55 : value)));
				}
				return Color.FromArgb(c[3], c[0], c[1], c[2]);
			}
			Color named = Color.FromName(text);
			if (!named.IsKnownColor) {
				throw new ArgumentException("Unknown color '" + theText + "'.");
			}
			return Color.FromArgb(named.ToArgb());
		}

		internal static string Format(Color theColor)
		{
			string text = theColor.R + " " + theColor.G + " " + theColor.B;
			return theColor.A == 255 ? text : text + " " + theColor.A;
		}
	}
}
