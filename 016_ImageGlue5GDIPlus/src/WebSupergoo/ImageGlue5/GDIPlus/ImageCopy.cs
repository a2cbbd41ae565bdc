using System;
using System.Drawing;
using System.ComponentModel;

namespace WebSupergoo.ImageGlue5.GDIPlus {
    /// <summary>
    /// Methods for copying between Bitmaps and Canvases.
    /// </summary>
    [Description("Methods for copying between Bitmaps and Canvases.")]
    [Category("Component")]
    public class ImageCopy : Component {
        /// <summary>
        /// Copies the contents of an ImageGlue Canvas into a .NET Bitmap object.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method allows an ImageGlue canvas to be copied into a Bitmap object
        /// for later use, or to be passed to another .NET method.
        /// Contrast with <see cref="ImageCopy.MakeCanvas"/> which copies a Bitmap into a Canvas.
        /// </para>
        /// </remarks>
        [Description("Makes a Bitmap out of a Canvas.")]
        [Category("Operation")]
        static public System.Drawing.Bitmap MakeBitmap(Canvas ca) {
            // A Canvas with zero width or height has no image to encode.
            if (ca.Width == 0 || ca.Height == 0) {
                throw new ApplicationException("Canvas does not contain an image.");
            }
            byte[] by;
            // The extension of the dummy name selects the encoding: BMP for "millions" and
            // "thousands" depths, GIF for every other depth.
            if (ca.Depth == "millions" || ca.Depth == "thousands") {
                by = ca.GetAs("dummy.bmp", "");
            } else {
                by = ca.GetAs("dummy.gif", "");
            }
            System.IO.MemoryStream st = new System.IO.MemoryStream(by);
            // The stream is left open because GDI+ needs it for the whole lifetime of a Bitmap
            // created from a stream.
            System.Drawing.Bitmap  bm = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromStream(st);
            return bm;
        }
        /// <summary>
        /// Copies the contents of an .NET Bitmap object into an ImageGlue Canvas object.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method allows a Bitmap object to be copied into an ImageGlue Canvas
        /// for further processing.
        /// </para>
        /// </remarks>
        [Description("Makes a Canvas out of a Bitmap.")]
        [Category("Operation")]
        static public Canvas MakeCanvas(System.Drawing.Bitmap bm) {
            if (bm.Width == 0 || bm.Height == 0) {
                throw new ApplicationException("Bitmap does not contain an image.");
            }
            // The capacity is only a size hint for 24-bit pixel data plus a header. For example,
            // 100x50 gives 15,200 bytes, and the stream grows if that is not enough.
            System.IO.MemoryStream st= new System.IO.MemoryStream(bm.Width*bm.Height*3 + 200);
            bm.Save(st, System.Drawing.Imaging.ImageFormat.Bmp);
            st.Close();
            Canvas ca =  new Canvas();
            // GetBuffer still returns the data after Close.
            ca.DrawData(st.GetBuffer(), "dummy.bmp", "");
            return ca;
        }
    }
}
