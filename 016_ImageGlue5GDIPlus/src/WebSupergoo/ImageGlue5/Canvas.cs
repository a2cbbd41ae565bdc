using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// An object that you can draw and paint onto.
	/// </summary>
	[
	Description("An object that you can draw and paint onto."),
	Category("Component")
	]
	public class Canvas : System.ComponentModel.Component
	{
		/// <summary>
		/// Each wrapper creates its own COM canvas on construction. All state lives in that object;
		/// every member here only forwards to it.
		/// </summary>
		private WebSupergoo.ImageGlue5.COM.Canvas mCa = new WebSupergoo.ImageGlue5.COM.CanvasClass();

		/// <summary>
		/// Color depth of the canvas.
		/// </summary>
		[
		Description("Color depth of the canvas."),
		Category("Basics")
		]
		public virtual System.String Depth
		{
			get {return mCa.Depth;}
			set {mCa.Depth = value;}
		}

		/// <summary>
		/// Width of the canvas in pixels.
		/// </summary>
		[
		Description("Width of the canvas in pixels."),
		Category("Basics")
		]
		public virtual System.Int32 Width
		{
			get {return mCa.Width;}
			set {mCa.Width = value;}
		}

		/// <summary>
		/// Height of the canvas in pixels.
		/// </summary>
		[
		Description("Height of the canvas in pixels."),
		Category("Basics")
		]
		public virtual System.Int32 Height
		{
			get {return mCa.Height;}
			set {mCa.Height = value;}
		}

		/// <summary>
		/// Default color of the canvas.
		/// </summary>
		[
		Description("Default color of the canvas."),
		Category("Format")
		]
		public virtual System.Drawing.Color Color
		{
			// The COM canvas stores colors as strings, so every get and set converts through a new
			// XColor. A value read back is what survives that string form, not the Color object
			// assigned.
			get {
				XColor inColor = new XColor();
				inColor.String = mCa.Color;
				return inColor.Color;
			}
			set {
				XColor inColor = new XColor();
				inColor.Color = value;
				mCa.Color = inColor.String;
			}
		}

		/// <summary>
		/// Default color for drawing lines on the canvas.
		/// </summary>
		[
		Description("Default color for drawing lines on the canvas."),
		Category("Format")
		]
		public virtual System.Drawing.Color PenColor
		{
			get {
				XColor inColor = new XColor();
				inColor.String = mCa.PenColor;
				return inColor.Color;
			}
			set {
				XColor inColor = new XColor();
				inColor.Color = value;
				mCa.PenColor = inColor.String;
			}
		}

		/// <summary>
		/// Default color for filling shapes on the canvas.
		/// </summary>
		[
		Description("Default color for filling shapes on the canvas."),
		Category("Format")
		]
		public virtual System.Drawing.Color PaintColor
		{
			get {
				XColor inColor = new XColor();
				inColor.String = mCa.PaintColor;
				return inColor.Color;
			}
			set {
				XColor inColor = new XColor();
				inColor.Color = value;
				mCa.PaintColor = inColor.String;
			}
		}

		/// <summary>
		/// Default color for drawing text on the canvas.
		/// </summary>
		[
		Description("Default color for drawing text on the canvas."),
		Category("Format")
		]
		public virtual System.Drawing.Color TextColor
		{
			get {
				XColor inColor = new XColor();
				inColor.String = mCa.TextColor;
				return inColor.Color;
			}
			set {
				XColor inColor = new XColor();
				inColor.Color = value;
				mCa.TextColor = inColor.String;
			}
		}

		/// <summary>
		/// Default width of pen (in pixels) when drawing lines.
		/// </summary>
		[
		Description("Default width of pen (in pixels) when drawing lines."),
		Category("Format")
		]
		public virtual System.Int32 PenSize
		{
			get {return mCa.PenSize;}
			set {mCa.PenSize = value;}
		}

		/// <summary>
		/// Default font when drawing text.
		/// </summary>
		[
		Description("Default font when drawing text."),
		Category("Format")
		]
		public virtual System.String TextFont
		{
			get {return mCa.TextFont;}
			set {mCa.TextFont = value;}
		}

		/// <summary>
		/// Default font size (in points) when drawing text.
		/// </summary>
		[
		Description("Default font size (in points) when drawing text."),
		Category("Format")
		]
		public virtual System.Int32 TextSize
		{
			get {return mCa.TextSize;}
			set {mCa.TextSize = value;}
		}

		/// <summary>
		/// Default font style when drawing text.
		/// </summary>
		[
		Description("Default font style when drawing text."),
		Category("Format")
		]
		public virtual System.String TextStyle
		{
			get {return mCa.TextStyle;}
			set {mCa.TextStyle = value;}
		}

		/// <summary>
		/// Default font charset to be used when drawing text.
		/// </summary>
		[
		Description("Default font charset to be used when drawing text."),
		Category("Format")
		]
		public virtual System.String TextCharset
		{
			get {return mCa.TextCharset;}
			set {mCa.TextCharset = value;}
		}

		/// <summary>
		/// Default horizontal alignment for aligned objects.
		/// </summary>
		[
		Description("Default horizontal alignment for aligned objects."),
		Category("Misc")
		]
		public virtual System.String HAlign
		{
			get {return mCa.HAlign;}
			set {mCa.HAlign = value;}
		}

		/// <summary>
		/// Default vertical alignment for aligned objects.
		/// </summary>
		[
		Description("Default vertical alignment for aligned objects."),
		Category("Misc")
		]
		public virtual System.String VAlign
		{
			get {return mCa.VAlign;}
			set {mCa.VAlign = value;}
		}

		/// <summary>
		/// Whether colors are dithered or not.
		/// </summary>
		[
		Description("Whether colors are dithered or not."),
		Category("Misc")
		]
		public virtual System.Boolean Dither
		{
			get {return mCa.Dither;}
			set {mCa.Dither = value;}
		}

		/// <summary>
		/// The image to use when painting patterns.
		/// </summary>
		[
		Browsable(false),
		Description("The image to use when painting patterns."),
		Category("Misc")
		]
		public virtual System.IntPtr Pattern
		{
			// Handles cross to the COM side as 32-bit integers. ToInt32 throws OverflowException
			// when a pointer value needs more than 32 bits; the getter widens the integer back.
			get {return new System.IntPtr(mCa.Pattern);}
			set {mCa.Pattern = value.ToInt32();}
		}

		/// <summary>
		/// The image associated with this canvas.
		/// </summary>
		[
		Browsable(false),
		Description("The image associated with this canvas."),
		Category("Misc")
		]
		public virtual System.IntPtr Image
		{
			get {return new System.IntPtr(mCa.Image);}
		}

		/// <summary>
		/// Sets the specied color channel using another canvas as an intensity map.
		/// </summary>
		[
		Description("Sets the specied color channel using another canvas as an intensity map."),
		Category("Operation")
		]
		public virtual void SetChannel(String theChannel, System.IntPtr theImage)
		{
			// The handle goes through ToInt32, so it must fit in 32 bits or OverflowException is
			// thrown.
			mCa.SetChannel(theChannel, theImage.ToInt32());
		}

		/// <summary>
		/// Erases the whole of the canvas returning it to its natural color.
		/// </summary>
		[
		Description("Erases the whole of the canvas returning it to its natural color."),
		Category("Operation")
		]
		public virtual void Erase()
		{
			mCa.Erase();
		}

		/// <summary>
		/// Inverts the colors on the canvas.
		/// </summary>
		[
		Description("Inverts the colors on the canvas."),
		Category("Operation")
		]
		public virtual void Invert()
		{
			mCa.Invert();
		}

		/// <summary>
		/// Resets the canvas to a just-created state.
		/// </summary>
		[
		Description("Resets the canvas to a just-created state."),
		Category("Operation")
		]
		public virtual void Clear()
		{
			mCa.Clear();
		}

		/// <summary>
		/// Draws a graphic held in a file onto the canvas.
		/// </summary>
		[
		Description("Draws a graphic held in a file onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawFile(System.String thePath, System.String theParams)
		{
			// The COM drawing calls report the affected area as a string; XRect parses it into a
			// Rectangle.
			XRect inRect = new XRect();
			inRect.String = mCa.DrawFile(thePath, theParams);
			return inRect.Rectangle;
		}

		/// <summary>
		/// Draws a graphic held as raw data onto the canvas.
		/// </summary>
		[
		Description("Draws a graphic held as raw data onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawData(System.Byte[] theData, System.String theType, System.String theParams)
		{
			XRect inRect = new XRect();
			inRect.String = mCa.DrawData(theData, theType, theParams);
			return inRect.Rectangle;
		}

		/// <summary>
		/// Draws a graphic held in a stream onto the canvas.
		/// </summary>
		[
		Description("Draws a graphic held in a stream onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawStream(System.IO.Stream theStream, System.String theType, System.String theParams)
		{
			// Read data from the stream
			System.Int32 inLength = System.Convert.ToInt32(theStream.Length);
			// The Length above needs a seekable stream, and Convert.ToInt32 throws
			// OverflowException past Int32.MaxValue bytes. An empty stream gives an empty array.
			byte[] inData = new byte[inLength];
			// Reads once from the current Position. A stream not at position 0, or one whose
			// single Read returns fewer bytes, comes up short and throws below. For example,
			// Length 1000 at Position 200 gives at most 800 bytes.
			System.Int32 inBytes = theStream.Read(inData, 0, inLength);
			if (inBytes != inLength) {
				throw new ApplicationException("Unable to read all data from stream.");
			}
			// Closed only after a complete read; when the exception above is thrown the stream
			// stays open. After a successful call the caller's stream is closed.
			theStream.Close();

			// Draw the data
			return DrawData(inData, theType, theParams);
		}

		/// <summary>
		/// Draws or paints a shape onto the canvas.
		/// </summary>
		[
		Description("Draws or paints a shape onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawShape(System.String theShape, System.String theParams)
		{
			XRect inRect = new XRect();
			inRect.String = mCa.DrawShape(theShape, theParams);
			return inRect.Rectangle;
		}

		/// <summary>
		/// Draws a string of text onto the canvas.
		/// </summary>
		[
		Description("Draws a string of text onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawText(System.String theText, System.String theParams)
		{
			XRect inRect = new XRect();
			inRect.String = mCa.DrawText(theText, theParams);
			return inRect.Rectangle;
		}

		/// <summary>
		/// Draws another canvas onto the canvas.
		/// </summary>
		[
		Description("Draws another canvas onto the canvas."),
		Category("Operation")
		]
		public virtual System.Drawing.Rectangle DrawCanvas(System.IntPtr theImage, System.String theParams)
		{
			XRect inRect = new XRect();
			// Same 32-bit handle conversion as Pattern; the drawn area comes back as a string
			// parsed by XRect.
			inRect.String = mCa.DrawCanvas(theImage.ToInt32(), theParams);
			return inRect.Rectangle;
		}

		/// <summary>
		/// Returns the color at a specific location.
		/// </summary>
		[
		Description("Returns the color at a specific location."),
		Category("Operation")
		]
		public virtual System.Drawing.Color GetColor(System.Drawing.Point thePoint)
		{
			XPoint inPoint = new XPoint();
			XColor inColor = new XColor();
			inPoint.Point = thePoint;
			// The point goes across as a string built by XPoint, and the color comes back as a
			// string.
			inColor.String = mCa.GetColor(inPoint.String);
			return inColor.Color;
		}

		/// <summary>
		/// Returns the area that a string of drawn text would fill.
		/// </summary>
		[
		Description("Returns the area that a string of drawn text would fill."),
		Category("Operation")
		]
		public virtual System.String TextArea(System.String theText, System.String theParams, out System.Int32 theWidth, out System.Int32 theHeight, out System.Int32 theLineHeight)
		{
			object inWid, inHei, inLin;
			System.String inRes = mCa.TextArea(theText, theParams, out inWid, out inHei, out inLin);
			// The sizes arrive as object out values. Convert.ToInt32 turns a null into 0 and
			// throws if a value is not convertible.
			theWidth = System.Convert.ToInt32(inWid);
			theHeight = System.Convert.ToInt32(inHei);
			theLineHeight = System.Convert.ToInt32(inLin);
			return inRes;
		}

		/// <summary>
		/// Returns the number of characters that would be drawn into a specified rectangle.
		/// </summary>
		[
		Description("Returns the number of characters that would be drawn into a specified rectangle."),
		Category("Operation")
		]
		public virtual System.Int32 TextLength(System.String theText, System.String theParams, out System.Int32 theLength)
		{
			object inLen;
			// theLength is assigned the method's return value, so the return value and theLength
			// are always equal.
			theLength = mCa.TextLength(theText, theParams, out inLen);
			return theLength;
		}

		/// <summary>
		/// Saves the canvas as a file in a particular file format.
		/// </summary>
		[
		Description("Saves the canvas as a file in a particular file format."),
		Category("Operation")
		]
		public virtual void SaveAs(System.String thePath, System.String theParams)
		{
			mCa.SaveAs(thePath, theParams);
		}

		/// <summary>
		/// Gets the raw picture data in a particular file format.
		/// </summary>
		[
		Description("Gets the raw picture data in a particular file format."),
		Category("Operation")
		]
		public virtual System.Byte[] GetAs(System.String theType, System.String theParams)
		{
			// The COM result is untyped. The cast throws InvalidCastException for anything but a
			// byte array and passes a null through as null.
			return (System.Byte[])mCa.GetAs(theType, theParams);
		}

		/// <summary>
		/// Selects portions of the picture into an alpha channel.
		/// </summary>
		[
		Description("Selects portions of the picture into an alpha channel."),
		Category("Operation")
		]
		public virtual void Select(System.String theType, System.String theParams)
		{
			mCa.Select(theType, theParams);
		}

		/// <summary>
		/// Reduces the number of colors on the canvas.
		/// </summary>
		[
		Description("Reduces the number of colors on the canvas."),
		Category("Operation")
		]
		public virtual void ReduceColors(System.Object thePalette, System.Int32 theColors, System.Boolean theDither)
		{
			mCa.ReduceColors(thePalette, theColors, theDither);
		}

		/// <summary>
		/// Returns selected information about the canvas.
		/// </summary>
		[
		Description("Returns selected information about the canvas."),
		Category("Operation")
		]
		public virtual System.Object GetInfo(System.String theType)
		{
			return mCa.GetInfo(theType);
		}

		/// <summary>
		/// Both accessors convert through 32 bits like Pattern, so a value wider than that throws
		/// on set.
		/// </summary>
		internal System.IntPtr HDC
		{
			get {return new System.IntPtr(mCa.HDC);}
			set {mCa.HDC = value.ToInt32();}
		}

		internal System.IntPtr HBITMAP
		{
			get {return new System.IntPtr(mCa.HBITMAP);}
			set {mCa.HBITMAP = value.ToInt32();}
		}

		internal System.IntPtr GetVanillaHBITMAP()
		{
			return new System.IntPtr(mCa.GetVanillaHBITMAP());
		}

		internal void ReleaseVanillaHBITMAP(System.IntPtr inBM)
		{
			mCa.ReleaseVanillaHBITMAP(inBM.ToInt32());
		}

		protected override void Dispose(bool disposing)
		{
			// Release the canvas
			mCa.Clear();
			// Clear runs before the base dispose on both paths, explicit Dispose and finalization
			// with disposing false. It returns the COM canvas to its just-created state.
			base.Dispose (disposing);
		}

	}
}
