using System;
using System.ComponentModel;
using System.Drawing;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// An object class that encapsulates a Rectangle.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>XRect</b> describes a rectangular area on an image.
	/// </para>
	/// </remarks>
	[Category("Component")]
	[Description("An object that describes a rectangular area on an image.")]
	public class XRect : Component {
        /// <summary>
        /// A string representation of the rectangle.
        /// </summary>
		[Description("A string representation of the rectangle.")]
		virtual public string String {
			get {
			    return mXR.String;
			}
			set {
            mXR.String =  value;
			}
		}
        /// <summary>
        /// The offset of the right edge.
        /// </summary>
		[Description("The offset of the right edge.")]
		virtual public int Right {
			get {
			    return mXR.Right;
			}
			set {
            mXR.Right = value;
			}
		}
		[Description("The offset of the top edge.")]
		virtual public int Top {
			get {
			    return mXR.Top;
			}
			set {
            mXR.Top = value;
			}
		}
		[Description("The offset of the left edge.")]
		virtual public int Left {
			get {
			    return mXR.Left;
			}
			set {
			    mXR.Left = value;
			}
		}
		[Description("The offset of the bottom edge.")]
		virtual public int Bottom {
			get {
			    return mXR.Bottom;
			}
			set {
            mXR.Bottom = value;
			}
		}
		[Description("A string representation of the location of the top left corner point.")]
		virtual public string TopLeft {
			get {
			    return mXR.TopLeft;
			}
			set {
				mXR.TopLeft = value;
			}
		}
		[Description("A string representation of the location of the bottom right corner point.")]
		virtual public string BottomRight {
			get {
			    return mXR.BottomRight;
			}
			set {
				mXR.BottomRight  = value;
			}
		}
		[Description("The width of the rectangle.")]
		virtual public int Width {
			get {
			    return mXR.Width;
			}
		}
		[Description("The height of the rectangle.")]
		virtual public int Height {
			get {
				return mXR.Height;
			}
		}
        /// <summary>
        /// The .NET Rectangle from System.Drawing.
        /// </summary>
        /// <returns>A Rectangle object that encapsulates the rectangle information.</returns>
		[Description("The .NET Rectangle from System.Drawing.")]
		virtual public Rectangle Rectangle {
			get {
                // FromLTRB derives the size from the edges. For example, Left 10 and Right 30 give
                // a Width of 20. Width and Height are read-only, so change them through the edges.
                return Rectangle.FromLTRB(mXR.Left, mXR.Top, mXR.Right, mXR.Bottom);
			}
			set {
		        // Right and Bottom of a System.Drawing Rectangle are X+Width and Y+Height, so a
		        // round trip through this property keeps the same edges.
		        mXR.Left= value.Left;
	            mXR.Top = value.Top;
                mXR.Right = value.Right;
                mXR.Bottom = value.Bottom;
			}
		}

		/// <summary>
		/// Each XRect owns its own COM rectangle, and all properties read and write it.
		/// </summary>
		COM.XRect mXR         = new COM.XRectClass();
	}
}
