using System;
using System.Drawing;
using System.ComponentModel;

namespace WebSupergoo.ImageGlue5.GDIPlus {
    /// <summary>
    /// An object that wraps a Graphics object in a Canvas.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Wraps an ImageGlue <see cref="Canvas"/> around a .NET <b>Graphics</b>
    /// object, so that ImageGlue's drawing operations may be applied to it.
    /// </para>
    /// </remarks>
    /// <seealso cref="CanvasWrapper"/>
    [Description("An object that wraps a Graphics object in a Canvas.")]
    [Category("Component")]
    public class GraphicsWrapper : Component {
        /// <summary>
        /// Wraps a Graphics object in a Canvas.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method returns the created <b>Canvas</b> which must be stored by 
        /// the caller and passed unmodified to the <see cref="GraphicsWrapper"/>.Unwrap method. 
        /// ImageGlue <b>Canvas</b> operations must be applied to the <b>Canvas</b> object and not the 
        /// <b>Graphics</b> object. The Graphics reference passed in is set to null while it is wrapped.
        /// </para>
        /// <para>
        /// If ImageGlue processing is to be performed on an image that resides in a Bitmap
        /// then consider using the <see cref="ImageCopy.MakeCanvas"/> method instead.
        /// </para>
        /// </remarks>
        [Description("Wraps a Graphics object in a Canvas.")]
        [Category("Operation")]
        virtual public Canvas Wrap(ref Graphics gr) {
            // Only one Graphics can be wrapped at a time per instance. Unwrap clears both fields
            // so the wrapper can be used again.
            if (mGraphics != null) {
                throw new System.ApplicationException("Graphics already specified.");
            }
            mGraphics = gr;
            mCanvas   = new Canvas();
            // GetHdc locks the Graphics, and other calls on it fail until ReleaseHdc in Unwrap.
            // That is why the caller's reference is set to null below.
            mCanvas.HDC = mGraphics.GetHdc();
            gr            = null;
            return mCanvas;
        }
        /// <summary>
        /// Unwraps a Graphics object from a Canvas object.
        /// </summary>
        /// <returns>The .NET Graphics object passed in to the <see cref="GraphicsWrapper.Wrap"/> method.</returns>
        /// <param name="ca">The Canvas object previously created using <see cref="GraphicsWrapper.Wrap"/>.</param>
        [Description("Unwraps the Graphics object from the Canvas.")]
        [Category("Operation")]
        virtual public Graphics Unwrap(ref Canvas ca) {
            Graphics gr = mGraphics;
            // This is a reference comparison, so only the Canvas returned by Wrap is accepted.
            if (ca != mCanvas) {
                throw new System.ApplicationException("Canvas object is not wrapper object.");
            }
            // The HDC must be released before the Graphics is returned, or the Graphics stays
            // locked.
            mGraphics.ReleaseHdc(mCanvas.HDC);
            ca.Clear();
            ca              = mCanvas = null;
            mGraphics       = null;
            return gr;
        }


        private Canvas   mCanvas   = null;
        private Graphics mGraphics = null;
    }
}
