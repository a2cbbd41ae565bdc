// Stand-in for WebSupergoo ImageGlue 5 COM (not the real product): the color, rectangle and point objects of the
// COM layer that 016's XColor, XRect and XPoint forward to, converting ImageGlue's strings to numbers and back.
using System;
using WebSupergoo.Drawing;

namespace WebSupergoo.ImageGlue5.COM
{
	public class XColorClass : XColor
	{
	}

	/// <summary>A color: its string, its parts in percent and its Windows RGB value (0x00BBGGRR).</summary>
	public class XColor
	{
		private double mRed, mGreen, mBlue, mAlpha = 100;

		public string String
		{
			get { return ColorText.Format(ToColor()); }
			set {
				System.Drawing.Color c = ColorText.Parse(value);
				mRed = c.R / 2.55; mGreen = c.G / 2.55; mBlue = c.B / 2.55; mAlpha = c.A / 2.55;
			}
		}

		public double Red { get { return mRed; } set { mRed = value; } }
		public double Green { get { return mGreen; } set { mGreen = value; } }
		public double Blue { get { return mBlue; } set { mBlue = value; } }
		public double Alpha { get { return mAlpha; } set { mAlpha = value; } }

		public int RGB
		{
			get {
				System.Drawing.Color c = ToColor();
				return c.R | (c.G << 8) | (c.B << 16);
			}
			set {
				mRed = (value & 255) / 2.55; mGreen = ((value >> 8) & 255) / 2.55; mBlue = ((value >> 16) & 255) / 2.55; mAlpha = 100;
			}
		}

		private System.Drawing.Color ToColor()
		{
			return System.Drawing.Color.FromArgb(Part(mAlpha), Part(mRed), Part(mGreen), Part(mBlue));
		}

		private static int Part(double thePercent)
		{
			return Math.Max(0, Math.Min(255, (int)(thePercent * 2.55 + .5)));
		}
	}

	public class XRectClass : XRect
	{
	}

	/// <summary>A rectangle; its string is "left,top,right,bottom", its corners' strings "x,y".</summary>
	public class XRect
	{
		private int mLeft, mTop, mRight, mBottom;

		public string String
		{
			get { return mLeft + "," + mTop + "," + mRight + "," + mBottom; }
			set {
				double[] n = Parameters.ParseNumbers(value);
				mLeft = (int)n[0]; mTop = (int)n[1]; mRight = (int)n[2]; mBottom = (int)n[3];
			}
		}

		public int Left { get { return mLeft; } set { mLeft = value; } }
		public int Top { get { return mTop; } set { mTop = value; } }
		public int Right { get { return mRight; } set { mRight = value; } }
		public int Bottom { get { return mBottom; } set { mBottom = value; } }

		public string TopLeft
		{
			get { return mLeft + "," + mTop; }
			set {
				double[] n = Parameters.ParseNumbers(value);
				mLeft = (int)n[0]; mTop = (int)n[1];
			}
		}

		public string BottomRight
		{
			get { return mRight + "," + mBottom; }
			set {
				double[] n = Parameters.ParseNumbers(value);
				mRight = (int)n[0]; mBottom = (int)n[1];
			}
		}

		public int Width { get { return mRight - mLeft; } }
		public int Height { get { return mBottom - mTop; } }
	}

	public class XPointClass : XPoint
	{
	}

	/// <summary>A point; its string is "x,y".</summary>
	public class XPoint
	{
		private int mX, mY;

		public string String
		{
			get { return mX + "," + mY; }
			set {
				double[] n = Parameters.ParseNumbers(value);
				mX = (int)n[0]; mY = (int)n[1];
			}
		}

		public int x { get { return mX; } set { mX = value; } }
		public int y { get { return mY; } set { mY = value; } }
	}
}
