using System;
using System.ComponentModel;
using System.Drawing;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// An object class that encapsulates a color.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The <b>XColor</b> object provides access to color information as a string, as
	/// percentages, as an RGB value and as a .NET Color.
	/// </para>
	/// </remarks>
	[Category("Component")]
	[Description("An object that describes a color.")]
	public class XColor : Component {
		/// <summary>
		/// A string representation of the color.
		/// </summary>
		[Description("A string representation of the color.")]
		virtual public string String {
			get {
			    return mXC.String;
			}
			set {
            mXC.String = value;
			}
		}
		/// <summary>
		/// The red intensity of the color as a percentage.
		/// </summary>
		[Description("The red intensity of the color as a percentage.")]
		virtual public double Red{
			get {
			    return mXC.Red;
			}
			set {
            mXC.Red           = value;
			}
		}
        /// <summary>
        /// The green intensity of the color as a percentage.
        /// </summary>
		[Description("The green intensity of the color as a percentage.")]
		virtual public double Green {
			get {
			    return mXC.Green;
			}
			set {
				mXC.Green  = value;
			}
		}
        /// <summary>
        /// The blue intensity of the color as a percentage.
        /// </summary>
		[Description("The blue intensity of the color as a percentage.")]
		virtual public double Blue {
			get {
			    return mXC.Blue;
			}
			set {
            mXC.Blue = value;
			}
		}
        /// <summary>
        /// The alpha opacity of the color as a percentage.
        /// </summary>
		[Description("The alpha opacity of the color as a percentage.")]
		virtual public double Alpha {
			get {
			    return mXC.Alpha;
			}
			set {
				mXC.Alpha  = value;
			}
		}
        /// <summary>
        /// The standard RGB color representation.
        /// </summary>
		[Description("The standard RGB color representation.")]
		virtual public int RGB {
			get {
			    return mXC.RGB;
			}
			set {
				mXC.RGB      = value;
			}
		}
        /// <summary>
        /// The .NET Color from System.Drawing.
        /// </summary>
        /// <returns>A Color object that encapsulates the color information.</returns>
		[Description("The .NET Color from System.Drawing.")]
		virtual public Color Color {
			get {
                // Each percentage is mapped to 0-255 and rounded by adding .5 before truncation.
                // For example, Alpha 50 gives 50/100*255+.5 = 128.0, so 128, and 100 gives 255.5,
                // so 255. Percentages outside 0 to 100 give channel values that Color.FromArgb
                // rejects with an ArgumentException.
                return Color.FromArgb((int)((double)mXC.Alpha/100 * 255 + .5),
                    (int)((double)mXC.Red/100 * 255 + .5),
                    (int)((double)mXC.Green/100 * 255 + .5),
                    (int)((double)mXC.Blue/100 * 255 + .5));
			}
			set {
                // The inverse scale is applied without rounding. For example, R 128 becomes
                // 50.196%, and the getter maps that back to 128.
                mXC.Red      = (double)((double)value.R/255)*100;
                mXC.Green    = (double)((double)value.G/255)*100;
                mXC.Blue     = (double)((double)value.B/255)*100;
                mXC.Alpha    = (double)((double)value.A/255)*100;
			}
		}

		/// <summary>
		/// Each XColor owns its own COM color, and all properties read and write that one value.
		/// </summary>
		COM.XColor mXC        = new COM.XColorClass();
	}
}
