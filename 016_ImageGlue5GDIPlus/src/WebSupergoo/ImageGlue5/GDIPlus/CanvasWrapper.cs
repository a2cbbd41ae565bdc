using System.ComponentModel;
using System.Drawing;

namespace WebSupergoo.ImageGlue5.GDIPlus
{
    /// <summary>
    /// An object that wraps a Canvas in a Graphics object.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Wraps a .NET <b>Graphics</b> object around a ImageGlue <see cref="Canvas"/>
    /// object, so that .NET drawing operations may be applied to the Canvas.
    /// </para>
    /// <para>
    /// Wrapping a Canvas in a Graphics object may be used in many circumstances, but
    /// it is of most use in a scenario where an existing .NET method expecting a 
    /// Graphics object is being used to create an image which must passed to another
    /// piece of code expecting a Canvas.
    /// </para>
    /// </remarks>
    /// <seealso cref="GraphicsWrapper"/>
    [Description("An object that wraps a Canvas in a Graphics object.")]
    [Category("Component")]
    public class CanvasWrapper : Component {
        /// <summary>
        /// Wraps a Canvas in a Graphics object.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method returns the created Graphics object which must be stored by the
        /// caller and passed unmodified to the <see cref="CanvasWrapper"/>.Unwrap method.
        /// The Canvas reference passed in is set to null while it is wrapped.
        /// </para>
        /// </remarks>
        [Description("Wraps a Canvas in a Graphics object.")]
        [Category("Operation")]
        virtual public Graphics Wrap(ref Canvas ca) {
            // Only one Canvas can be wrapped at a time per instance. Unwrap clears the field so
            // the wrapper can be used again.
            if (mCanvas != null) {
                throw new System.ApplicationException("Canvas already specified.");
            }
            mCanvas   = ca;
            mGraphics = Graphics.FromHdc(mCanvas.HDC);
            // The caller's reference is cleared so the Canvas is not used directly while the
            // Graphics draws on its HDC.
            ca        = null;
            return mGraphics;
        }
        /// <summary>
        /// Unwraps a Graphics object back into a Canvas object.
        /// </summary>
        [Description("Unwraps the Canvas from the Graphics object.")]
        [Category("Operation")]
        virtual public Canvas Unwrap (ref Graphics gr) {
            Canvas ca = mCanvas;
            // This is a reference comparison, so only the Graphics returned by Wrap is accepted.
            if (gr != mGraphics) {
                throw new System.ApplicationException("Graphics object is not wrapper object.");
            }
            // Disposing the Graphics ends GDI+ drawing on the HDC before the Canvas is handed
            // back.
            gr.Dispose();
            gr = mGraphics  = null;
            mCanvas         = null;
            return ca;
        }


        private Canvas   mCanvas   = null;
        private Graphics mGraphics = null;
    }
}
