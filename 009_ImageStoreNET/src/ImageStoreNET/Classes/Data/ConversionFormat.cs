/*
 * Describes one image output format (file type, target size, resolution, aspect handling and
 * colour profile) and how two such descriptions combine. If two formats share a positive id, Merge
 * clones one of them. Otherwise it builds the result field by field: the factory picks the type,
 * and each dimension takes the smaller positive value. If the result matches one of the inputs,
 * that input is returned instead. EqualsFormatData compares only the fields that affect output, so
 * it ignores the id and names.
 */
using System;
using System.Xml.Serialization;


namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ConversionFormat.
	/// </summary>
	[Serializable]
	[XmlType( Namespace="http://imagestore.example/imagestorews" )]
	public class ConversionFormat : ICloneable
	{
		/// <summary>
		/// -1 marks a format without a stored id; the result of a field-by-field merge keeps this
		/// value.
		/// </summary>
		private int _conversionFormatId = -1;
		private string _name;
		private string _translatedName = null;
		private ConversionFormatTypes _conversionFormatType = ConversionFormatTypes.Jpeg;		
		private int _height = 0;
		private int _width = 0;
		private int _dpi = 0;
		private bool _keepAspectRatio = true;
		private bool _systemFormat = false;
		private string _iCCProfile;
		public bool Selected = false;
		public bool Download = false;

		/// <summary>
		/// XMLSerializer does not support setting readonly properties. Which sucks.
		/// </summary>
		[Obsolete("Only used by serialization")]
		public ConversionFormat()
		{
		}
		public ConversionFormat( int conversionFormatId, string name, ConversionFormatTypes conversionFormatType, int height, int width, int dpi, bool keepAspectRatio, bool systemFormat, string iccProfile )
		{
			this._conversionFormatId = conversionFormatId;
			this._name = name;
			this._conversionFormatType = conversionFormatType;
			this._height = height;
			this._width = width;
			this._dpi = dpi;
			this._keepAspectRatio = keepAspectRatio;
			this._systemFormat = systemFormat;
			this._iCCProfile = iccProfile;
		}
		
		public ConversionFormat( int conversionFormatId, string name, ConversionFormatTypes conversionFormatType, int height, int width, int dpi, bool keepAspectRatio, bool systemFormat )
			: this( conversionFormatId, name, conversionFormatType, height, width, dpi, keepAspectRatio, systemFormat, null )
		{
		}
		
		/// <summary>
		/// Shared marker for no conversion: id 0, no size or DPI, flagged as a system format. Its
		/// fields are settable, so a change made through this reference is seen by every code path
		/// that reads it.
		/// </summary>
		public static ConversionFormat Original = new ConversionFormat(0, null, ConversionFormatTypes.Original, 0, 0, 0, true, true);
		
		public int ConversionFormatId
		{
			get{ return _conversionFormatId; }
			set{ this._conversionFormatId = value; }
		}
		
		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}
		public string TranslatedName
		{
			get
			{ 
				// The translation is looked up again on every read, which replaces any value
				// stored through the setter. When the lookup returns null, Name is returned
				// instead.
				_translatedName = TranslateClass.GetTranslatedConversionFormat( ConversionFormatId );
				if(_translatedName == null)
				{
					return Name;
				}
				else
				{
					return _translatedName;
				}
			}
			set{this._translatedName = value;}
		}

		public string ICCProfile
		{
			get{ return _iCCProfile; }
			set{ this._iCCProfile = value; }
		}
		

		public ConversionFormatTypes ConversionFormatType
		{
			get{ return _conversionFormatType; }
			set{ this._conversionFormatType = value; }
		}
		
		public int Height
		{
			get{ return _height; }
			set{ this._height = value; }
		}
		
		public int Width
		{
			get{ return _width; }
			set{ this._width = value; }
		}
		
		public int DPI
		{
			get{ return _dpi; }
			set{ this._dpi = value; }
		}
		
		public bool KeepAspectRatio
		{
			get{ return _keepAspectRatio; }
			set{ this._keepAspectRatio = value; }
		}
		
		public bool SystemFormat
		{
			get{ return _systemFormat; }
			set{ this._systemFormat = value; }
		}

		[XmlIgnore]
		public bool IsOriginal
		{
			// All four conditions must hold, so an Original-type format with a non-zero width does
			// not count as the original.
			get{ return this.ConversionFormatType == ConversionFormatTypes.Original && 
					   this.Height == 0 && 
					   this.Width == 0 && 
					   this.DPI == 0;}
		}

		#region object members
		public object Clone()
		{
			ConversionFormat clone = new ConversionFormat(this.ConversionFormatId, this.Name, this.ConversionFormatType, this.Height, this.Width,
				this.DPI, this.KeepAspectRatio, this.SystemFormat, this.ICCProfile);
			clone.Download = this.Download;
			clone.Selected = this.Selected;
			return clone;
		}
		public ConversionFormat Merge(ConversionFormat format)
		{
			ConversionFormat newFormat = null;	
			// Only a positive, matching id counts as the same stored format, so two unsaved
			// formats with id -1 are merged field by field.
			if(ConversionFormatId > 0 && format.ConversionFormatId == ConversionFormatId)
			{
				newFormat = Clone() as ConversionFormat;
			}
			else
			{
				newFormat = new ConversionFormat();
				newFormat.SystemFormat = true;
				newFormat.ConversionFormatType = ConversionFormatTypeFactory.MergeFormatTypes( ConversionFormatType, format.ConversionFormatType );
				newFormat.ICCProfile = ICCProfile != null ? ICCProfile : format.ICCProfile;
				// For DPI, width and height, zero or below means unset and the other side's value
				// is taken. When both are set, the smaller wins: widths 800 and 600 give 600,
				// while widths 800 and 0 give 800.
				newFormat.DPI = DPI <= 0 ? format.DPI : ( format.DPI <= 0 ? DPI : Math.Min(DPI, format.DPI ) );
				newFormat.Width = Width <= 0 ? format.Width : ( format.Width <= 0 ? Width : Math.Min(Width, format.Width ) );
				newFormat.Height = Height <= 0 ? format.Height : ( format.Height <= 0 ? Height : Math.Min(Height, format.Height ) );
				newFormat.KeepAspectRatio = KeepAspectRatio && format.KeepAspectRatio;
				// Returning an existing instance when the merge changed nothing keeps that
				// instance's id and name. The IsOriginal check means this is not handed back when
				// it is the original format.
				if(newFormat.EqualsFormatData(this, true) && !newFormat.IsOriginal )
				{
					newFormat = this;
				}
				else if(newFormat.EqualsFormatData(format, true))
				{
					newFormat = format;
				}
			}
			// This runs on whichever object is returned, so when this or format comes back
			// unchanged, its own Download flag is set in place.
			newFormat.Download = this.Download || format.Download;
			return newFormat;
		}

		/// <summary>
		/// Id, names, Selected and Download are not compared.
		/// </summary>
		public bool EqualsFormatData(ConversionFormat format, bool ignoreSystemFormatFlag)
		{
			return format.ConversionFormatType == ConversionFormatType && 
						 format.Height == Height &&
						 format.Width == Width &&
						 format.DPI == DPI &&
						 format.KeepAspectRatio == KeepAspectRatio &&
						 format.ICCProfile == ICCProfile &&
						 (ignoreSystemFormatFlag || format.SystemFormat == SystemFormat);
		}
		#endregion
	}
}
