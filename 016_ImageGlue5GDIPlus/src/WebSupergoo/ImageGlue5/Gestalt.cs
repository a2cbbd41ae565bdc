using System;
using System.ComponentModel;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// The gestalt class contains methods for querying the environment
	/// </summary>
    /// <remarks>
    /// <para>
    /// The <b>Gestalt</b> object is used to provide information about the 
    /// ImageGlue environment, provide a custom license key, and control how
    /// error messages are reported.
    /// </para>
    /// </remarks>
	[Description("An object that gives general information about the environment.")]
	[Category("Component")]
	public class Gestalt : Component {
		/// <summary>
		/// The version of ImageGlue.
		/// </summary>
		[Description("The version of ImageGlue.")]
		virtual public string Version {
			get {
			    return mGs.Version;
			}
		}
		/// <summary>
		/// The version of QuickTime available.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The <b>QuickTime</b> property can be used to detect whether QuickTime is
		/// available and to produce an alternate experience when QuickTime is missing.
		/// </para>
		/// </remarks>
		[Description("The version of QuickTime available.")]
		virtual public string QuickTime {
			get {
			    return mGs.QuickTime;
			}
		}
		/// <summary>
		/// A collection of the Graphic Exporters available.
		/// </summary>
		[Description("A collection of the Graphic Exporters available.")]
		virtual public System.Collections.ArrayList GraphicsExporters {
			get {
			    System.Collections.ArrayList ar = new System.Collections.ArrayList();
				// COM collections are indexed from 1 to Count inclusive, which is why the loop
				// runs over those bounds.
				COM.Exporters fcol = (COM.Exporters)mGs.GraphicsExporters;
				for (int no =  1; no <=  fcol.Count; ++no) {
				    ar.Add(fcol[no]);
				}
				// Each read builds a new snapshot. The read-only wrapper makes Add or Remove on
				// the result throw NotSupportedException.
				return System.Collections.ArrayList.ReadOnly(ar);
			}
		}
		/// <summary>
		/// A collection of the <b>Fonts</b> available.
		/// </summary>
		[Description("A collection of the Fonts available.")]
		virtual public System.Collections.ArrayList Fonts {
			get {
				System.Collections.ArrayList ar = new System.Collections.ArrayList();
				COM.Fonts fcol = (COM.Fonts)mGs.Fonts;
				// This uses the same 1-based copy as GraphicsExporters.
				for (int no =  1; no <=  fcol.Count; ++no) {
				    ar.Add(fcol[no]);
				}
				return System.Collections.ArrayList.ReadOnly(ar);
			}
		}
        /// <summary>
        /// Whether errors are being redirected to the application's Event Log.
        /// </summary>
		[Description("Whether errors are being redirected to the Event Log.")]
		virtual public bool LogErrors {
			get {
			    return mGs.LogErrors;
			}
			set {
				mGs.LogErrors = value;
			}
		}
        /// <summary>
        /// The licence key to apply.
        /// </summary>
		[Description("The current license details.")]
		virtual public string License {
			get {
				return mGs.License;
			}
			set {
				mGs.License = value;
			}
		}

		/// <summary>
		/// The licence key to apply (UK spelling of <b>License</b>).
		/// </summary>
        [Browsable(false)]
        [Obsolete("Use the License property instead")]
		[Description("The current licence details (UK).")]
		virtual public string Licence {
			get {
				// Licence forwards to the COM object's own Licence member, not to the License
				// property of this class.
				return mGs.Licence;
			}
			set {
				mGs.Licence = value;
			}
		}
        /// <summary>
        /// The largest image that ImageGlue will accept (numbers of pixels wide or high)
        /// </summary>
        /// <remarks>
        /// <para>
        /// Set this to a smaller number to prevent ImageGlue from accepting pathologically
        /// large images.
        /// </para>
        /// </remarks>
		[Description("The largest image that ImageGlue will accept (numbers of pixels wide or high).")]
		virtual public int MaxSize {
			get {
				return mGs.MaxSize;
			}
			set {
				// MaxSize limits the width or height in pixels, so lowering it rejects larger
				// images.
				mGs.MaxSize = value;
			}
		}
		/// <summary>
		/// The font charset to be used.
		/// </summary>
		[Description("The font charset to be used.")]
		virtual public string TextCharset {
			get {
			    return mGs.TextCharset;
			}
			set {
				mGs.TextCharset = value;
			}
		}

		/// <summary>
		/// Reads binary data from a file.
		/// </summary>
		[Description("Reads binary data from a file.")]
		virtual public Byte[] Read(string thePath) {
			// The COM result is cast to a byte array, and the cast throws if the call returns
			// anything else.
			return (Byte[])mGs.Read(thePath);
		}
		/// <summary>
		/// Writes binary data to a file.
		/// </summary>
		[Description("Saves binary data into a file.")]
		virtual public void Save(string thePath, Byte[] theData) {
			mGs.Save(thePath, theData);
		}
        /// <summary>
        /// Puts a message into the application's Event Log.
        /// </summary>
		[Description("Puts a message into the Event Log.")]
		virtual public void Log(string theMessage) {
		    mGs.Log(theMessage);
		}

		/// <summary>
		/// Every Gestalt instance creates its own COM object, and all members forward to it.
		/// </summary>
		COM.Gestalt mGs = new COM.GestaltClass();
	}
}
