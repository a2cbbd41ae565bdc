// Stand-in for WebSupergoo ImageGlue 5 COM (not the real product): the canvas of the COM layer that 016's
// WebSupergoo.ImageGlue5.Canvas forwards to, drawing on a 32-bit System.Drawing bitmap. A new canvas is empty and
// takes the size of the first thing drawn on it; its natural color is transparent white.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using WebSupergoo.Drawing;

namespace WebSupergoo.ImageGlue5.COM
{
	/// <summary>The creatable class of the canvas.</summary>
	public class CanvasClass : Canvas
	{
	}

	/// <summary>
	/// Paints onto a lazily created 32-bit ARGB bitmap, which stays null until a draw call or the
	/// Width or Height setter calls Resize; Resize keeps the old pixels at the top left and fills
	/// the rest with Color. Other canvases are reached through integer handles: reading Image
	/// registers this canvas in Handles, and DrawCanvas, SetChannel and a nonzero Pattern look
	/// canvases up there, while Clear runs Reset, which frees the bitmap and removes the handle.
	/// Each draw call parses its own parameter string, with the canvas settings as defaults, and
	/// returns the touched area through Parameters.RectText. Pixel work goes through whole arrays
	/// from Pixels.Get and Pixels.Set, and files are decoded and encoded by Picture.
	/// </summary>
	public class Canvas
	{
		private Bitmap mBitmap;
		private int mWidth, mHeight, mPenSize, mTextSize, mPattern, mHandle;
		private string mDepth, mTextFont, mTextStyle, mTextCharset, mHAlign, mVAlign;
		private Color mColor, mPenColor, mPaintColor, mTextColor;
		private bool mDither;

		public Canvas()
		{
			Reset();
		}

		private void Reset()
		{
			if (mBitmap != null) mBitmap.Dispose();
			if (mHandle != 0) Handles.Remove(mHandle);
			mBitmap = null;
			mWidth = mHeight = mPattern = mHandle = 0;
			mPenSize = 1;
			mTextSize = 12;
			mDepth = "millions";
			mTextFont = "Arial";
			mTextStyle = "";
			mTextCharset = Gestalt.Settings.TextCharset;
			mHAlign = "left";
			mVAlign = "top";
			mColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
			mPenColor = mPaintColor = mTextColor = System.Drawing.Color.Black;
			mDither = true;
		}

		public string Depth { get { return mDepth; } set { mDepth = value; } }
		public int Width { get { return mWidth; } set { Resize(value, mHeight); } }
		public int Height { get { return mHeight; } set { Resize(mWidth, value); } }
		public string Color { get { return ColorText.Format(mColor); } set { mColor = ColorText.Parse(value); } }
		public string PenColor { get { return ColorText.Format(mPenColor); } set { mPenColor = ColorText.Parse(value); } }
		public string PaintColor { get { return ColorText.Format(mPaintColor); } set { mPaintColor = ColorText.Parse(value); } }
		public string TextColor { get { return ColorText.Format(mTextColor); } set { mTextColor = ColorText.Parse(value); } }
		public int PenSize { get { return mPenSize; } set { mPenSize = value; } }
		public string TextFont { get { return mTextFont; } set { mTextFont = value; } }
		public int TextSize { get { return mTextSize; } set { mTextSize = value; } }
		public string TextStyle { get { return mTextStyle; } set { mTextStyle = value; } }
		public string TextCharset { get { return mTextCharset; } set { mTextCharset = value; } }
		public string HAlign { get { return mHAlign; } set { mHAlign = value; } }
		public string VAlign { get { return mVAlign; } set { mVAlign = value; } }
		public bool Dither { get { return mDither; } set { mDither = value; } }

		/// <summary>Handle of the canvas whose image paints shapes (0: PaintColor).</summary>
		public int Pattern { get { return mPattern; } set { mPattern = value; } }

		/// <summary>Handle of this canvas' image, for DrawCanvas, SetChannel and Pattern.</summary>
		public int Image
		{
			get {
				if (mHandle == 0) mHandle = Handles.Add(this);
				return mHandle;
			}
		}

		// Device contexts and GDI bitmaps are Windows GDI handles; libgdiplus has none to give.
		public int HDC
		{
			get { throw new NotSupportedException("Canvas.HDC: there are no GDI device contexts on this platform."); }
			set { throw new NotSupportedException("Canvas.HDC: there are no GDI device contexts on this platform."); }
		}

		public int HBITMAP
		{
			get { throw new NotSupportedException("Canvas.HBITMAP: there are no GDI bitmaps on this platform."); }
			set { throw new NotSupportedException("Canvas.HBITMAP: there are no GDI bitmaps on this platform."); }
		}

		public int GetVanillaHBITMAP()
		{
			throw new NotSupportedException("Canvas.GetVanillaHBITMAP: there are no GDI bitmaps on this platform.");
		}

		public void ReleaseVanillaHBITMAP(int theBitmap)
		{
			throw new NotSupportedException("Canvas.ReleaseVanillaHBITMAP: there are no GDI bitmaps on this platform.");
		}

		/// <summary>Sets a channel (alpha, red, green or blue) from the grey levels of another canvas, stretched to this one.</summary>
		public void SetChannel(string theChannel, int theImage)
		{
			Canvas other = (Canvas)Handles.Get(theImage);
			if (mBitmap == null || other.mBitmap == null) return;
			string channel = theChannel.ToLower();
			int shift = channel == "alpha" ? 24 : (channel == "red" ? 16 : (channel == "green" ? 8 : (channel == "blue" ? 0 : -1)));
			if (shift < 0) throw new ArgumentException("Unknown channel '" + theChannel + "'.");
			using (Bitmap map = new Bitmap(mWidth, mHeight, PixelFormat.Format32bppArgb)) {
				using (Graphics g = Graphics.FromImage(map)) {
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage(other.mBitmap, new Rectangle(0, 0, mWidth, mHeight));
				}
				int[] pixels = Pixels.Get(mBitmap), levels = Pixels.Get(map);
				for (int i = 0; i < pixels.Length; i++) {
					pixels[i] = (pixels[i] & ~(255 << shift)) | (Pixels.Intensity(levels[i]) << shift);
				}
				Pixels.Set(mBitmap, pixels);
			}
		}

		public void Erase()
		{
			if (mBitmap == null) return;
			using (Graphics g = Graphics.FromImage(mBitmap)) {
				g.Clear(mColor);
			}
		}

		public void Invert()
		{
			if (mBitmap == null) return;
			int[] pixels = Pixels.Get(mBitmap);
			for (int i = 0; i < pixels.Length; i++) pixels[i] ^= 0x00FFFFFF;
			Pixels.Set(mBitmap, pixels);
		}

		public void Clear()
		{
			Reset();
		}

		public string DrawFile(string thePath, string theParams)
		{
			using (Bitmap source = Picture.Decode(File.ReadAllBytes(thePath))) {
				return DrawBitmap(source, theParams);
			}
		}

		public string DrawData(object theData, string theType, string theParams)
		{
			using (Bitmap source = Picture.Decode((byte[])theData)) {
				return DrawBitmap(source, theParams);
			}
		}

		public string DrawCanvas(int theImage, string theParams)
		{
			Canvas other = (Canvas)Handles.Get(theImage);
			if (other.mBitmap == null) return Parameters.RectText(Rectangle.Empty);
			using (Bitmap source = (Bitmap)other.mBitmap.Clone()) {
				return DrawBitmap(source, theParams);
			}
		}

		/// <summary>
		/// Draws a picture. Where the whole picture goes: Rect=l,t,r,b, or Pos=x,y and Size=w,h (default: natural size
		/// at 0,0). SrcRect=l,t,r,b clips the picture to a part of it, drawn where that part lies in the whole.
		/// Scale=x,y and Rotate=degrees (anticlockwise) turn about Pin=x,y (from the top left of the whole, default
		/// the middle of what is drawn). Drawing respects transparency (Mode=transparent).
		/// </summary>
		private string DrawBitmap(Bitmap theSource, string theParams)
		{
			Parameters p = new Parameters(theParams);
			Rectangle src = new Rectangle(0, 0, theSource.Width, theSource.Height);
			Rectangle r;
			if (p.TryRect("SrcRect", out r)) src = Rectangle.Intersect(src, r);
			if (src.Width <= 0 || src.Height <= 0) return Parameters.RectText(Rectangle.Empty);
			Rectangle whole;
			if (!p.TryRect("Rect", out whole)) {
				double[] pos = p.Numbers("Pos"), size = p.Numbers("Size");
				whole = new Rectangle(pos != null ? (int)pos[0] : 0, pos != null ? (int)pos[1] : 0,
					size != null ? (int)size[0] : theSource.Width, size != null ? (int)size[1] : theSource.Height);
			}
			double sx = (double)whole.Width / theSource.Width, sy = (double)whole.Height / theSource.Height;
			Rectangle dest = Rectangle.FromLTRB(whole.X + (int)Math.Round(src.Left * sx), whole.Y + (int)Math.Round(src.Top * sy),
				whole.X + (int)Math.Round(src.Right * sx), whole.Y + (int)Math.Round(src.Bottom * sy));
			using (Matrix m = new Matrix()) {
				double[] scale = p.Numbers("Scale");
				double rotate = p.Number("Rotate", 0);
				if (scale != null || rotate != 0) {
					double[] pin = p.Numbers("Pin");
					PointF at = pin != null ? new PointF(whole.X + (float)pin[0], whole.Y + (float)pin[1])
						: new PointF(dest.X + dest.Width / 2f, dest.Y + dest.Height / 2f);
					m.Translate(at.X, at.Y);
					m.Rotate(-(float)rotate);
					if (scale != null) m.Scale((float)scale[0], (float)scale[scale.Length > 1 ? 1 : 0]);
					m.Translate(-at.X, -at.Y);
				}
				PointF[] corners = new PointF[] {new PointF(dest.Left, dest.Top), new PointF(dest.Right, dest.Top),
					new PointF(dest.Left, dest.Bottom), new PointF(dest.Right, dest.Bottom)};
				m.TransformPoints(corners);
				float left = float.MaxValue, top = float.MaxValue, right = float.MinValue, bottom = float.MinValue;
				foreach (PointF c in corners) {
					left = Math.Min(left, c.X); top = Math.Min(top, c.Y); right = Math.Max(right, c.X); bottom = Math.Max(bottom, c.Y);
				}
				Rectangle bounds = Rectangle.FromLTRB((int)Math.Floor(left + 0.01), (int)Math.Floor(top + 0.01),
					(int)Math.Ceiling(right - 0.01), (int)Math.Ceiling(bottom - 0.01));
				if (mBitmap == null) {
					m.Translate(-bounds.X, -bounds.Y, MatrixOrder.Append);
					bounds.Location = Point.Empty;
					Resize(bounds.Width, bounds.Height);
					if (mBitmap == null) return Parameters.RectText(Rectangle.Empty);
					mBitmap.SetResolution(theSource.HorizontalResolution, theSource.VerticalResolution);
				}
				using (Graphics g = Graphics.FromImage(mBitmap))
				using (ImageAttributes attributes = new ImageAttributes()) {
					g.Transform = m;
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.PixelOffsetMode = PixelOffsetMode.HighQuality;
					attributes.SetWrapMode(WrapMode.TileFlipXY);
					g.DrawImage(theSource, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
				}
				return Parameters.RectText(Rectangle.Intersect(bounds, new Rectangle(0, 0, mWidth, mHeight)));
			}
		}

		/// <summary>Shapes: rect, oval and line, in Rect=l,t,r,b (default the canvas); PaintColor, PenColor and PenSize may be given.</summary>
		public string DrawShape(string theShape, string theParams)
		{
			Parameters p = new Parameters(theParams);
			Rectangle r;
			if (!p.TryRect("Rect", out r)) r = new Rectangle(0, 0, mWidth, mHeight);
			if (mBitmap == null) Resize(r.Right, r.Bottom);
			if (mBitmap == null) return Parameters.RectText(Rectangle.Empty);
			Color paint = p.Text("PaintColor") != null ? ColorText.Parse(p.Text("PaintColor")) : mPaintColor;
			Color penColor = p.Text("PenColor") != null ? ColorText.Parse(p.Text("PenColor")) : mPenColor;
			float size = (float)p.Number("PenSize", mPenSize);
			string shape = theShape.ToLower();
			using (Graphics g = Graphics.FromImage(mBitmap))
			using (Brush brush = mPattern != 0 ? (Brush)new TextureBrush(((Canvas)Handles.Get(mPattern)).mBitmap) : new SolidBrush(paint))
			using (Pen pen = new Pen(penColor, Math.Max(size, 1))) {
				RectangleF edge = new RectangleF(r.X + size / 2, r.Y + size / 2, r.Width - size, r.Height - size);
				if (shape == "rect" || shape == "rectangle") {
					g.FillRectangle(brush, r);
					if (size > 0) g.DrawRectangle(pen, edge.X, edge.Y, edge.Width, edge.Height);
				} else if (shape == "oval" || shape == "ellipse") {
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.FillEllipse(brush, r);
					if (size > 0) g.DrawEllipse(pen, edge);
				} else if (shape == "line") {
					g.SmoothingMode = SmoothingMode.AntiAlias;
					g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
				} else {
					throw new ArgumentException("Unknown shape '" + theShape + "'.");
				}
			}
			return Parameters.RectText(Rectangle.Intersect(r, new Rectangle(0, 0, mWidth, mHeight)));
		}

		/// <summary>Text in Rect=l,t,r,b or at Pos=x,y; TextFont, TextSize, TextStyle, TextColor, HAlign and VAlign may be given.</summary>
		public string DrawText(string theText, string theParams)
		{
			Parameters p = new Parameters(theParams);
			using (Font font = MakeFont(p))
			using (StringFormat format = MakeFormat(p)) {
				Rectangle area = TextRect(theText, p, font, format);
				if (mBitmap == null) Resize(area.Right, area.Bottom);
				if (mBitmap == null) return Parameters.RectText(Rectangle.Empty);
				Color color = p.Text("TextColor") != null ? ColorText.Parse(p.Text("TextColor")) : mTextColor;
				using (Graphics g = Graphics.FromImage(mBitmap))
				using (SolidBrush brush = new SolidBrush(color)) {
					g.TextRenderingHint = TextRenderingHint.AntiAlias;
					g.DrawString(theText, font, brush, area, format);
				}
				return Parameters.RectText(area);
			}
		}

		public string GetColor(string thePoint)
		{
			double[] xy = Parameters.ParseNumbers(thePoint);
			int x = (int)xy[0], y = (int)xy[1];
			if (mBitmap == null || x < 0 || y < 0 || x >= mWidth || y >= mHeight) return ColorText.Format(mColor);
			return ColorText.Format(mBitmap.GetPixel(x, y));
		}

		/// <summary>The rectangle that the text would fill, and its width, height and line height.</summary>
		public string TextArea(string theText, string theParams, out object theWidth, out object theHeight, out object theLineHeight)
		{
			Parameters p = new Parameters(theParams);
			using (Font font = MakeFont(p))
			using (StringFormat format = MakeFormat(p))
			using (Bitmap scratch = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(scratch)) {
				Rectangle area = TextRect(theText, p, font, format);
				SizeF size = g.MeasureString(theText, font, area.Width > 0 ? area.Width : 100000, format);
				theWidth = (int)Math.Ceiling(size.Width);
				theHeight = (int)Math.Ceiling(size.Height);
				theLineHeight = (int)Math.Ceiling(font.GetHeight(g));
				return Parameters.RectText(new Rectangle(area.X, area.Y, (int)theWidth, (int)theHeight));
			}
		}

		/// <summary>The number of characters of the text that fit into Rect=l,t,r,b.</summary>
		public int TextLength(string theText, string theParams, out object theLength)
		{
			Parameters p = new Parameters(theParams);
			int chars = theText.Length, lines;
			Rectangle area;
			if (p.TryRect("Rect", out area)) {
				using (Font font = MakeFont(p))
				using (StringFormat format = MakeFormat(p))
				using (Bitmap scratch = new Bitmap(1, 1))
				using (Graphics g = Graphics.FromImage(scratch)) {
					g.MeasureString(theText, font, new SizeF(area.Width, area.Height), format, out chars, out lines);
				}
			}
			theLength = chars;
			return chars;
		}

		public void SaveAs(string thePath, string theParams)
		{
			File.WriteAllBytes(thePath, Encode(Path.GetExtension(thePath), theParams));
		}

		/// <summary>The canvas as file data; the type is a file name or extension (e.g. "dummy.bmp").</summary>
		public object GetAs(string theType, string theParams)
		{
			string extension = Path.GetExtension(theType);
			return Encode(extension.Length > 0 ? extension : theType, theParams);
		}

		private byte[] Encode(string theExtension, string theParams)
		{
			if (mBitmap == null) throw new InvalidOperationException("The canvas is empty: there is nothing to save.");
			return Picture.Encode(mBitmap, theExtension, new Parameters(theParams));
		}

		/// <summary>
		/// Makes a selection the alpha channel: all, none, rect or oval (Rect=l,t,r,b) or color (Color=...,
		/// Tolerance=percent). Selected pixels become opaque, the others transparent.
		/// </summary>
		public void Select(string theType, string theParams)
		{
			if (mBitmap == null) return;
			Parameters p = new Parameters(theParams);
			Rectangle r;
			if (!p.TryRect("Rect", out r)) r = new Rectangle(0, 0, mWidth, mHeight);
			string type = theType.ToLower();
			Color key = p.Text("Color") != null ? ColorText.Parse(p.Text("Color")) : mColor;
			double tolerance = p.Number("Tolerance", 0) * 2.55;
			int[] pixels = Pixels.Get(mBitmap);
			for (int y = 0; y < mHeight; y++) {
				for (int x = 0; x < mWidth; x++) {
					int c = pixels[y * mWidth + x];
					bool inside;
					if (type == "all") inside = true;
					else if (type == "none") inside = false;
					else if (type == "rect") inside = r.Contains(x, y);
					else if (type == "oval") {
						double dx = (x + 0.5 - r.X - r.Width / 2.0) / (r.Width / 2.0), dy = (y + 0.5 - r.Y - r.Height / 2.0) / (r.Height / 2.0);
						inside = dx * dx + dy * dy <= 1;
					} else if (type == "color") {
						inside = Math.Abs(((c >> 16) & 255) - key.R) <= tolerance && Math.Abs(((c >> 8) & 255) - key.G) <= tolerance
							&& Math.Abs((c & 255) - key.B) <= tolerance;
					} else throw new ArgumentException("Unknown selection '" + theType + "'.");
					pixels[y * mWidth + x] = (c & 0x00FFFFFF) | (inside ? unchecked((int)0xFF000000) : 0);
				}
			}
			Pixels.Set(mBitmap, pixels);
		}

		/// <summary>Reduces the colors to a palette (WINDOWS_GRAY, GRAYSCALE, WINDOWS_PAL, SHADES, COLORS_216 or ADAPTIVE) of at most theColors.</summary>
		public void ReduceColors(object thePalette, int theColors, bool theDither)
		{
			if (mBitmap == null) return;
			int[] pixels = Pixels.Get(mBitmap);
			int[] palette = Pixels.MakePalette(Convert.ToString(thePalette), theColors, pixels);
			int[] indexes = Pixels.Map(pixels, mWidth, palette, theDither);
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = (pixels[i] & unchecked((int)0xFF000000)) | (palette[indexes[i]] & 0x00FFFFFF);
			}
			Pixels.Set(mBitmap, pixels);
		}

		/// <summary>Information about the canvas: width, height, depth, colors (number of colors used) or alpha (any transparency).</summary>
		public object GetInfo(string theType)
		{
			string type = theType.ToLower();
			if (type == "width") return mWidth;
			if (type == "height") return mHeight;
			if (type == "depth") return mDepth;
			if (type == "colors" || type == "alpha") {
				int[] pixels = mBitmap != null ? Pixels.Get(mBitmap) : new int[0];
				Dictionary<int, bool> colors = new Dictionary<int, bool>();
				bool alpha = false;
				foreach (int c in pixels) {
					colors[c] = true;
					alpha |= ((c >> 24) & 255) != 255;
				}
				return type == "colors" ? (object)colors.Count : alpha;
			}
			return null;
		}

		private void Resize(int theWidth, int theHeight)
		{
			mWidth = Math.Max(0, theWidth);
			mHeight = Math.Max(0, theHeight);
			Bitmap old = mBitmap;
			mBitmap = null;
			if (mWidth > 0 && mHeight > 0) {
				mBitmap = new Bitmap(mWidth, mHeight, PixelFormat.Format32bppArgb);
				if (old != null) mBitmap.SetResolution(old.HorizontalResolution, old.VerticalResolution);
				using (Graphics g = Graphics.FromImage(mBitmap)) {
					g.Clear(mColor);
					if (old != null) {
						g.CompositingMode = CompositingMode.SourceCopy;
						g.DrawImage(old, new Rectangle(0, 0, old.Width, old.Height));
					}
				}
			}
			if (old != null) old.Dispose();
		}

		private Font MakeFont(Parameters p)
		{
			string family = p.Text("TextFont") != null ? p.Text("TextFont") : mTextFont;
			float size = (float)p.Number("TextSize", mTextSize);
			string style = (p.Text("TextStyle") != null ? p.Text("TextStyle") : mTextStyle).ToLower();
			FontStyle fontStyle = FontStyle.Regular;
			if (style.Contains("bold")) fontStyle |= FontStyle.Bold;
			if (style.Contains("italic")) fontStyle |= FontStyle.Italic;
			if (style.Contains("underline")) fontStyle |= FontStyle.Underline;
			if (style.Contains("strikeout")) fontStyle |= FontStyle.Strikeout;
			try {
				return new Font(family, size, fontStyle, GraphicsUnit.Point);
			} catch (ArgumentException) {
				return new Font(FontFamily.GenericSansSerif, size, fontStyle, GraphicsUnit.Point);
			}
		}

		private StringFormat MakeFormat(Parameters p)
		{
			string h = (p.Text("HAlign") != null ? p.Text("HAlign") : mHAlign).ToLower();
			string v = (p.Text("VAlign") != null ? p.Text("VAlign") : mVAlign).ToLower();
			StringFormat format = new StringFormat();
			format.Alignment = h == "center" || h == "middle" ? StringAlignment.Center : (h == "right" ? StringAlignment.Far : StringAlignment.Near);
			format.LineAlignment = v == "middle" || v == "center" ? StringAlignment.Center : (v == "bottom" ? StringAlignment.Far : StringAlignment.Near);
			return format;
		}

		private Rectangle TextRect(string theText, Parameters p, Font theFont, StringFormat theFormat)
		{
			Rectangle area;
			if (p.TryRect("Rect", out area)) return area;
			double[] pos = p.Numbers("Pos");
			using (Bitmap scratch = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(scratch)) {
				SizeF size = g.MeasureString(theText, theFont, 100000, theFormat);
				return new Rectangle(pos != null ? (int)pos[0] : 0, pos != null ? (int)pos[1] : 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}
	}
}
