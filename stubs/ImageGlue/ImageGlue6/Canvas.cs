// Stand-in for WebSupergoo ImageGlue 6 (not the real product): the members of ImageGlue 6's Canvas that 008's
// ConvertImageUtil calls (Width, Height), on the same canvas as the ImageGlue 5 COM stand-in.
namespace WebSupergoo.ImageGlue6
{
	public class Canvas
	{
		private WebSupergoo.ImageGlue5.COM.Canvas mCanvas = new WebSupergoo.ImageGlue5.COM.CanvasClass();

		public int Width { get { return mCanvas.Width; } set { mCanvas.Width = value; } }
		public int Height { get { return mCanvas.Height; } set { mCanvas.Height = value; } }
	}
}
