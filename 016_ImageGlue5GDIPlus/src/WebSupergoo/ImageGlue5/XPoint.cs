using System;
using System.ComponentModel;
using System.Drawing;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// An object class that encapsulates a point on a canvas.
	/// </summary>
	/// <remarks>
	/// <para>
	/// <b>XPoint</b> provides access to point location definition
	/// </para>
	/// </remarks>
	[Description("An object that describes the location of a point on an image.")]
	[Category("Component")]
	public class XPoint : Component {
        /// <summary>
        /// A string representation of the point
        /// </summary>
		[Description("A string representation of the point.")]
		virtual public string String {
			get {
			    return mXP.String;
			}
			set {
            mXP.String = value;
			}
		}
        /// <summary>
        /// The horizontal offset of the point from the top left.
        /// </summary>
		[Description("The horizontal offset of the point from the top left.")]
		virtual public int x {
			get {
			    return mXP.x;
			}
			set {
            mXP.x = value;
			}
		}
        /// <summary>
        /// The vertical offset of the point from the top left.
        /// </summary>
        [Description("The vertical offset of the point from the top left.")]
		virtual public int y {
			get {
			    return mXP.y;
			}
			set {
            mXP.y = value;
			}
		}
        /// <summary>
        /// Gets the .NET framework object that most closely represents this object.
        /// </summary>
        /// <returns>A Point object that encapsulates the x and y information.</returns>
		[Description("The .NET Point from System.Drawing.")]
		virtual public Point Point {
			get {
				// A new Point is built from x and y on every read, so changing the returned Point
				// does not change this object.
				return new Point(mXP.x, mXP.y);
			}
			set {
                // x and y are set one after the other, so for a moment the COM point holds the new
                // x with the old y.
                mXP.x  = value.X;
                mXP.y  = value.Y;
			}
		}

		/// <summary>
		/// Each XPoint owns its own COM point.
		/// </summary>
		COM.XPoint mXP        = new COM.XPointClass();
	}
}
