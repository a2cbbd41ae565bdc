// Stand-in for WebSupergoo ImageGlue (not the real product): reads ImageGlue's parameter strings,
// e.g. "size=200,100 pos=-10,-20 SrcRect=0,0,50,50 Quality=80 colorprofile='a b.icc'". Names ignore case.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace WebSupergoo.Drawing
{
	internal class Parameters
	{
		private Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal Parameters(string theText)
		{
			string text = theText == null ? "" : theText;
			int i = 0;
			while (i < text.Length) {
				while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
				int start = i;
				while (i < text.Length && text[i] != '=' && !char.IsWhiteSpace(text[i])) i++;
				string name = text.Substring(start, i - start);
				string value = "true";
				if (i < text.Length && text[i] == '=') {
					i++;
					if (i < text.Length && (text[i] == '\'' || text[i] == '"')) {
						char quote = text[i++];
						int end = text.IndexOf(quote, i);
						if (end < 0) end = text.Length;
						value = text.Substring(i, end - i);
						i = end + 1;
					} else {
						start = i;
						while (i < text.Length && !char.IsWhiteSpace(text[i])) i++;
						value = text.Substring(start, i - start);
					}
				}
				if (name.Length > 0) mValues[name] = value;
			}
		}

		internal string Text(string theName)
		{
			string value;
			return mValues.TryGetValue(theName, out value) ? value : null;
		}

		internal bool Flag(string theName)
		{
			string value = Text(theName);
			return value != null && (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "1" || value.Equals("yes", StringComparison.OrdinalIgnoreCase));
		}

		internal double Number(string theName, double theDefault)
		{
			double[] numbers = Numbers(theName);
			return numbers != null && numbers.Length > 0 ? numbers[0] : theDefault;
		}

		/// <summary>A comma separated list of numbers, or null when the parameter is not given.</summary>
		internal double[] Numbers(string theName)
		{
			return ParseNumbers(Text(theName));
		}

		internal bool TryRect(string theName, out Rectangle theRect)
		{
			theRect = Rectangle.Empty;
			double[] n = Numbers(theName);
			if (n == null || n.Length < 4) return false;
			theRect = Rectangle.FromLTRB((int)Math.Round(n[0]), (int)Math.Round(n[1]), (int)Math.Round(n[2]), (int)Math.Round(n[3]));
			return true;
		}

		internal static double[] ParseNumbers(string theText)
		{
			if (theText == null) return null;
			string[] parts = theText.Split(new char[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
			double[] numbers = new double[parts.Length];
			for (int i = 0; i < parts.Length; i++) {
				numbers[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			return numbers;
		}

		/// <summary>ImageGlue's rectangle strings are "left,top,right,bottom".</summary>
		internal static string RectText(Rectangle theRect)
		{
			return theRect.Left + "," + theRect.Top + "," + theRect.Right + "," + theRect.Bottom;
		}
	}
}
