using System;
using System.ComponentModel;
using System.Collections;

namespace WebSupergoo.ImageGlue5
{
	/// <summary>
	/// An object to get information about a graphic without drawing it.
	/// </summary>
	[
	Description("An object to get information about a graphic without drawing it."),
	Category("Component")
	]
	public class Graphic : System.ComponentModel.Component, System.Collections.IEnumerable
	{
		/// <summary>
		/// Each wrapper creates its own COM graphic; every member forwards to it, and nested
		/// wrappers refer to objects it returns.
		/// </summary>
		private WebSupergoo.ImageGlue5.COM.Graphic mGr = new WebSupergoo.ImageGlue5.COM.GraphicClass();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The enumerator is a snapshot: an array sized from Count before enumerating and
			// filled with fresh wrappers, so later changes are not seen. More items than Count
			// throw IndexOutOfRangeException; fewer leave null entries at the end.
			Int32 count = mGr.Count;
			Int32 index = 0;
			WebSupergoo.ImageGlue5.Graphic.Image[] array = new WebSupergoo.ImageGlue5.Graphic.Image[count];
			foreach (WebSupergoo.ImageGlue5.COM.IGraphicImage I in mGr) {
				array[index++] = new WebSupergoo.ImageGlue5.Graphic.Image(I);
			}
			return array.GetEnumerator();
		}

		/// <summary>
		/// A particular image referenced by index.
		/// </summary>
		[
		Description("A particular image referenced by index.")
		]
		public virtual WebSupergoo.ImageGlue5.Graphic.Image this[Int32 theIndex]
		{
			get {
				// Indexes are 1-based: only 1 through Count are valid, so 0 always throws, and
				// every index throws when Count is 0.
				if (theIndex < 1 || theIndex > mGr.Count) {
					throw new System.ArgumentOutOfRangeException();
				}
				// A new wrapper is built on each access, so two reads of the same index are not
				// reference-equal.
				return new WebSupergoo.ImageGlue5.Graphic.Image(mGr[theIndex]);
			}
		}

		/// <summary>
		/// The number of images available.
		/// </summary>
		[
		Browsable(false),
		Description("The number of images available.")
		]
		public virtual System.Int32 Count
		{
			get {return mGr.Count;}
		}

		/// <summary>
		/// Whether to scan for IPTC-NAA information.
		/// </summary>
		[
		Description("Whether to scan for IPTC-NAA information.")
		]
		public virtual System.Boolean ReadIPTC
		{
			get {return mGr.ReadIPTC;}
			set {mGr.ReadIPTC = value;}
		}

		/// <summary>
		/// Whether to scan all the sub-images or just the first.
		/// </summary>
		[
		Description("Whether to scan all the sub-images or just the first.")
		]
		public virtual System.Boolean ReadImages
		{
			get {return mGr.ReadImages;}
			set {mGr.ReadImages = value;}
		}

		/// <summary>
		/// The human readable name describing the graphic format.
		/// </summary>
		[
		Description("The human readable name describing the graphic format."),
		Browsable(false)
		]
		public virtual System.String Format
		{
			get {return mGr.Format;}
		}

		/// <summary>
		/// True if the graphic is drawable otherwise false.
		/// </summary>
		[
		Browsable(false),
		Description("True if the graphic is drawable otherwise false.")
		]
		public virtual System.Boolean Drawable
		{
			get {return mGr.Drawable;}
		}

		/// <summary>
		/// IPTC-NAA information about the image.
		/// </summary>
		[
		Browsable(false),
		Description("IPTC-NAA information about the image.")
		]
		public virtual WebSupergoo.ImageGlue5.Graphic.IPTCInfo IPTC
		{
			get {return new WebSupergoo.ImageGlue5.Graphic.IPTCInfo(mGr.IPTC);}
		}

		/// <summary>
		/// Clears the graphic object.
		/// </summary>
		[
		Category("Operation"),
		Description("Clears the graphic object.")
		]
		public virtual void Clear()
		{
			mGr.Clear();
		}

		/// <summary>
		/// Use this to set the graphic in terms of a file path.
		/// </summary>
		[
		Description("Use this to set the graphic in terms of a file path."),
		Category("Operation")
		]
		public virtual void SetFile(System.String thePath)
		{
			mGr.SetFile(thePath);
		}

		/// <summary>
		/// Use this to set the graphic in terms of raw data.
		/// </summary>
		[
		Category("Operation"),
		Description("Use this to set the graphic in terms of raw data.")
		]
		public virtual void SetData(System.Byte[] theData, System.String theType)
		{
			mGr.SetData(theData, theType);
		}

		/// <summary>
		/// Use this to set the graphic in terms of a stream.
		/// </summary>
		[
		Description("Use this to set the graphic in terms of a stream."),
		Category("Operation")
		]
		public virtual void SetStream(System.IO.Stream theStream, System.String theType)
		{
			// Read data from the stream
			System.Int32 inLength = System.Convert.ToInt32(theStream.Length);
			// The Length above needs a seekable stream, and Convert.ToInt32 throws
			// OverflowException past Int32.MaxValue bytes.
			byte[] inData = new byte[inLength];
			// Same single Read as Canvas.DrawStream: it starts at the current Position, and any
			// shortfall throws below, e.g. Position 200 of Length 1000 yields at most 800 bytes.
			System.Int32 inBytes = theStream.Read(inData, 0, inLength);
			if (inBytes != inLength) {
				throw new ApplicationException("Unable to read all data from stream.");
			}
			// Closed only after a complete read; on the exception above the stream stays open.
			theStream.Close();

			// Set the data
			mGr.SetData(inData, theType);
		}

		/// <summary>
		/// An object that describes an individual image.
		/// </summary>
		[
		Description("An object that describes an individual image.")
		]
		public class Image : System.ComponentModel.Component
		{
			private WebSupergoo.ImageGlue5.COM.IGraphicImage mGI;

			/// <summary>
			/// Stores the reference it is given, so every property reads the live COM image rather
			/// than values captured here.
			/// </summary>
			internal Image(WebSupergoo.ImageGlue5.COM.IGraphicImage inGI)
			{
				// Store the reference
				mGI = inGI;
			}

			/// <summary>
			/// Color depth of the image.
			/// </summary>
			[
			Description("Color depth of the image.")
			]
			public virtual System.String Depth
			{
				get {return mGI.Depth;}
			}

			/// <summary>
			/// Resolution of the image in dots per inch (dpi).
			/// </summary>
			[
			Description("Resolution of the image in dots per inch (dpi).")
			]
			public virtual System.Int32 Resolution
			{
				get {return mGI.Resolution;}
			}

			/// <summary>
			/// The natural color space of the image.
			/// </summary>
			[
			Description("The natural color space of the image.")
			]
			public virtual System.String ColorSpace
			{
				get {return mGI.ColorSpace;}
			}

			/// <summary>
			/// Whether the image contains an ICC profile.
			/// </summary>
			[
			Description("Whether the image contains an ICC profile.")
			]
			public virtual System.Boolean ColorProfile
			{
				get {return mGI.ColorProfile;}
			}

			/// <summary>
			/// Natural rectangle of the image.
			/// </summary>
			[
			Description("Natural rectangle of the image.")
			]
			public virtual System.String Rectangle
			{
				get {return mGI.Rectangle;}
			}

			/// <summary>
			/// Natural width of the image.
			/// </summary>
			[
			Description("Natural width of the image.")
			]
			public virtual System.Int32 Width
			{
				get {return mGI.Width;}
			}

			/// <summary>
			/// Natural height of the image.
			/// </summary>
			[
			Description("Natural height of the image.")
			]
			public virtual System.Int32 Height
			{
				get {return mGI.Height;}
			}

			/// <summary>
			/// Natural length of the media in seconds.
			/// </summary>
			[
			Description("Natural length of the media in seconds.")
			]
			public virtual System.Double Time
			{
				get {return mGI.Time;}
			}

		}

		/// <summary>
		/// A collection of IPTC information (IPTC-NAA Information Interchange Model Version 4).
		/// </summary>
		[
		Description("A collection of IPTC information (IPTC-NAA Information Interchange Model Version 4).")
		]
		public class IPTCInfo : System.Collections.IEnumerable
		{
			/// <summary>
			/// The internal constructor is the only way to build this, and it always assigns the
			/// COM collection.
			/// </summary>
			private WebSupergoo.ImageGlue5.COM.IGraphicIPTC mGI = null;

			internal IPTCInfo(WebSupergoo.ImageGlue5.COM.IGraphicIPTC inG)
			{
				mGI = inG;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				// Same snapshot as Graphic's enumerator: sized from Count first, so the enumerated
				// items must not exceed Count, and any shortfall leaves trailing nulls.
				Int32 count = mGI.Count;
				Int32 index = 0;
				WebSupergoo.ImageGlue5.Graphic.IPTCItem[] array = new WebSupergoo.ImageGlue5.Graphic.IPTCItem[count];
				foreach (WebSupergoo.ImageGlue5.COM.IIPTCItem I in mGI) {
					array[index++] = new WebSupergoo.ImageGlue5.Graphic.IPTCItem(I);
				}
				return array.GetEnumerator();
			}

			/// <summary>
			/// A particular IPTC item referenced by index.
			/// </summary>
			[
			Category("Behaviour"),
			Description("A particular IPTC item referenced by index.")
			]
			public virtual WebSupergoo.ImageGlue5.Graphic.IPTCItem this[Int32 theIndex]
			{
				get {
					// 1-based like Graphic's indexer: 0 and anything above Count throw.
					if (theIndex < 1 || theIndex > mGI.Count) {
						throw new System.ArgumentOutOfRangeException();
					}
					return new WebSupergoo.ImageGlue5.Graphic.IPTCItem(mGI[theIndex]);
				}
			}

			/// <summary>
			/// A particular IPTC item referenced by name.
			/// </summary>
			[
			Category("Behaviour"),
			Description("A particular IPTC item referenced by name.")
			]
			public virtual WebSupergoo.ImageGlue5.Graphic.IPTCItem this[System.String theName]
			{
				// Unlike the numeric indexer, no check is made here; the name goes straight to the
				// COM collection.
				get {return new WebSupergoo.ImageGlue5.Graphic.IPTCItem(mGI[theName]);}
			}

			/// <summary>
			/// The number of IPTC items available.
			/// </summary>
			[
			Category("Behaviour"),
			Description("The number of IPTC items available.")
			]
			public virtual System.Int32 Count
			{
				get{return mGI.Count;}
			}

			/// <summary>
			/// Adds or changes an item of IPTC information.
			/// </summary>
			[
			Category("Behaviour"),
			Description("Adds or changes an item of IPTC information.")
			]
			public virtual WebSupergoo.ImageGlue5.Graphic.IPTCItem Add(String theField, bool theReplace)
			{
				return new WebSupergoo.ImageGlue5.Graphic.IPTCItem(mGI.Add(theField, theReplace));
			}

			/// <summary>
			/// Deletes an item of IPTC information.
			/// </summary>
			[
			Category("Behaviour"),
			Description("Deletes an item of IPTC information.")
			]
			public virtual void Delete(System.String theField)
			{
				mGI.Delete(theField);
			}

			/// <summary>
			/// Combines an existing JPEG with the current IPTC information.
			/// </summary>
			[
			Category("Behaviour"),
			Description("Combines an existing JPEG with the current IPTC information.")
			]
			public System.String Embed(System.String theImagePath)
			{
				// The path overload returns a string and the data overload a byte array. Each
				// casts the untyped COM result and throws InvalidCastException on any other type.
				return (System.String)mGI.Embed(theImagePath);
			}

			/// <summary>
			/// Combines an existing JPEG with the current IPTC information.
			/// </summary>

			[
			Category("Behaviour"),
			Description("Combines an existing JPEG with the current IPTC information.")
			]
			public System.Byte[] Embed(System.Byte[] theImageData)
			{
				return (System.Byte[])mGI.Embed(theImageData);
			}

			/// <summary>
			/// Gets the value of a matching field.
			/// </summary>
			[
			Category("Behaviour"),
			Description("Gets the value of a matching field.")
			]
			public System.String Value(System.String theField)
			{
				return mGI.Value(theField);
			}

			/// <summary>
			/// Gets the values of all matching fields.
			/// </summary>
			[
			Category("Behaviour"),
			Description("Gets the values of all matching fields.")
			]
			public System.String Values(System.String theField, System.String theDelimiter)
			{
				return mGI.Values(theField, theDelimiter);
			}

		}

		/// <summary>
		/// An item of IPTC information (IPTC-NAA Information Interchange Model Version 4).
		/// </summary>
		[
		Category("Component"),
		Description("An item of IPTC information (IPTC-NAA Information Interchange Model Version 4).")
		]
		public class IPTCItem
		{
			private WebSupergoo.ImageGlue5.COM.IIPTCItem mII;

			/// <summary>
			/// Stores the COM item reference; Text writes go straight through to it.
			/// </summary>
			internal IPTCItem(WebSupergoo.ImageGlue5.COM.IIPTCItem inII)
			{
				mII = inII;
			}

			/// <summary>
			/// DataSet Number.
			/// </summary>
			[
			Description("DataSet Number.")
			]
			public virtual int DataSet {
				get {return mII.DataSet;}
			}

			/// <summary>
			/// Record Number.
			/// </summary>
			[
			Description("Record Number.")
			]
			public virtual int Record {
				get {return mII.Record;}
			}

			/// <summary>
			/// Record Name.
			/// </summary>
			[
			Description("Record Name.")
			]
			public virtual System.String Name {
				get {return mII.Name;}
			}

			/// <summary>
			/// Record value as string.
			/// </summary>
			[
			Description("Record value as string.")
			]
			public virtual System.String Text {
				get {return mII.Text;}
				set {mII.Text = value;}
			}
	
			/// <summary>
			/// Record value as data.
			/// </summary>
			[
			Description("Record value as data.")
			]
			public virtual System.Byte[] Data {
				// The cast throws InvalidCastException unless the COM value is a byte array; null
				// passes through.
				get {return (System.Byte[])mII.Data;}
			}


		}

	}
}
