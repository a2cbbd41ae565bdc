// Stand-in for WebSupergoo ImageGlue 6 (not the real product): the members of ImageGlue 6's Canvas that 008's
// ConvertImageUtil (Width, Height) and 007's ImageConverter call, on the same canvas as the ImageGlue 5 COM stand-in
// (the drawing, shape, channel, color and save parameters are the ones described there).
using System;

namespace WebSupergoo.ImageGlue6
{
	public class Canvas : IDisposable
	{
		private WebSupergoo.ImageGlue5.COM.Canvas mCanvas = new WebSupergoo.ImageGlue5.COM.CanvasClass();

		public int Width { get { return mCanvas.Width; } set { mCanvas.Width = value; } }
		public int Height { get { return mCanvas.Height; } set { mCanvas.Height = value; } }

		/// <summary>Color of shapes' insides, e.g. "255 255 255" or "white".</summary>
		public string PaintColor { get { return mCanvas.PaintColor; } set { mCanvas.PaintColor = value; } }

		/// <summary>Color of shapes' outlines.</summary>
		public string PenColor { get { return mCanvas.PenColor; } set { mCanvas.PenColor = value; } }

		/// <summary>Draws a graphic file; returns the rectangle drawn ("left,top,right,bottom").</summary>
		public string DrawFile(string thePath, string theParams)
		{
			return mCanvas.DrawFile(thePath, theParams);
		}

		/// <summary>Draws another canvas; returns the rectangle drawn.</summary>
		public string DrawCanvas(Canvas theCanvas, string theParams)
		{
			return mCanvas.DrawCanvas(theCanvas.mCanvas.Image, theParams);
		}

		/// <summary>Draws a rect, oval or line.</summary>
		public string DrawShape(string theShape, string theParams)
		{
			return mCanvas.DrawShape(theShape, theParams);
		}

		/// <summary>Sets a channel (alpha, red, green or blue) from the grey levels of another canvas.</summary>
		public void SetChannel(string theChannel, Canvas theCanvas)
		{
			mCanvas.SetChannel(theChannel, theCanvas.mCanvas.Image);
		}

		/// <summary>Reduces the colors to a palette: WINDOWS_GRAY, GRAYSCALE, WINDOWS_PAL, SHADES, COLORS_216 or ADAPTIVE.</summary>
		public void ReduceColors(string thePalette, int theColors, bool theDither)
		{
			mCanvas.ReduceColors(thePalette, theColors, theDither);
		}

		/// <summary>Saves the canvas in the format of the file's extension.</summary>
		public void SaveAs(string thePath, string theParams)
		{
			mCanvas.SaveAs(thePath, theParams);
		}

		/// <summary>Lets go of the canvas' image.</summary>
		public void Dispose()
		{
			mCanvas.Clear();
		}
	}
}
