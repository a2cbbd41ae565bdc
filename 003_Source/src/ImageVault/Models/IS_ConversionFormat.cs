/*
 * Maps one row of dbo.IS_ConversionFormats, a named output format with a file format, optional
 * height, width and DPI, aspect-ratio options, an optional ICC profile, sharpening and compression
 * quality. Every column setter follows the same order: compare, Changing hook, PropertyChanging,
 * store, PropertyChanged, Changed hook. An equal value skips all of these steps. The entity also
 * holds the set of IS_AlbumIdentityConversionFormatsViewRight rows that share its
 * ConversionFormatId. The constructor wires that set to attach and detach callbacks, which keep
 * each child's back-reference pointing at this format.
 */
namespace ImageVault.Models
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_ConversionFormats")]
	public partial class IS_ConversionFormat : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every PropertyChanging raise; the empty name does not say which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ConversionFormatId;
		
		private string _Name;
		
		private string _Format;
		
		/// <summary>
		/// Height, Width and DPI map nullable Int columns, so a database NULL reads back as a null
		/// value rather than 0.
		/// </summary>
		private System.Nullable<int> _Height;
		
		private System.Nullable<int> _Width;
		
		private System.Nullable<int> _DPI;
		
		/// <summary>
		/// Stored as a TinyInt byte rather than a bool, so it can hold any value from 0 to 255.
		/// </summary>
		private byte _KeepAspectRatio;
		
		private System.Nullable<byte> _SystemFormat;
		
		private string _ICCProfile;
		
		private bool _UnsharpMask;
		
		private int _CompressionQuality;
		
		private decimal _AspectRatio;
		
		/// <summary>
		/// Holds the child rows joined on ConversionFormatId. The instance is created once in the
		/// constructor and is never replaced.
		/// </summary>
		private EntitySet<IS_AlbumIdentityConversionFormatsViewRight> _IS_AlbumIdentityConversionFormatsViewRights;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnConversionFormatIdChanging(int value);
    partial void OnConversionFormatIdChanged();
    partial void OnNameChanging(string value);
    partial void OnNameChanged();
    partial void OnFormatChanging(string value);
    partial void OnFormatChanged();
    partial void OnHeightChanging(System.Nullable<int> value);
    partial void OnHeightChanged();
    partial void OnWidthChanging(System.Nullable<int> value);
    partial void OnWidthChanged();
    partial void OnDPIChanging(System.Nullable<int> value);
    partial void OnDPIChanged();
    partial void OnKeepAspectRatioChanging(byte value);
    partial void OnKeepAspectRatioChanged();
    partial void OnSystemFormatChanging(System.Nullable<byte> value);
    partial void OnSystemFormatChanged();
    partial void OnICCProfileChanging(string value);
    partial void OnICCProfileChanged();
    partial void OnUnsharpMaskChanging(bool value);
    partial void OnUnsharpMaskChanged();
    partial void OnCompressionQualityChanging(int value);
    partial void OnCompressionQualityChanged();
    partial void OnAspectRatioChanging(decimal value);
    partial void OnAspectRatioChanged();
    #endregion

		public IS_ConversionFormat()
		{
			// Adding an entity to the set calls attach_…, and removing one calls detach_…. This
			// keeps both sides of the relation in step. OnCreated runs last, so a partial
			// implementation already sees the set.
			this._IS_AlbumIdentityConversionFormatsViewRights = new EntitySet<IS_AlbumIdentityConversionFormatsViewRight>(new Action<IS_AlbumIdentityConversionFormatsViewRight>(this.attach_IS_AlbumIdentityConversionFormatsViewRights), new Action<IS_AlbumIdentityConversionFormatsViewRight>(this.detach_IS_AlbumIdentityConversionFormatsViewRights));
			OnCreated();
		}
		
		/// <summary>
		/// The database assigns this value as an IDENTITY on insert. AutoSync.OnInsert copies the
		/// generated value back into the entity after the insert, so it stays 0 until then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConversionFormatId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ConversionFormatId
		{
			get
			{
				return this._ConversionFormatId;
			}
			set
			{
				if ((this._ConversionFormatId != value))
				{
					this.OnConversionFormatIdChanging(value);
					this.SendPropertyChanging();
					this._ConversionFormatId = value;
					this.SendPropertyChanged("ConversionFormatId");
					this.OnConversionFormatIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Limited to 100 characters in the database, and the column rejects NULL. CanBeNull=false
		/// states the same rule to the mapping.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="VarChar(100) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Format", DbType="VarChar(20) NOT NULL", CanBeNull=false)]
		public string Format
		{
			get
			{
				return this._Format;
			}
			set
			{
				if ((this._Format != value))
				{
					this.OnFormatChanging(value);
					this.SendPropertyChanging();
					this._Format = value;
					this.SendPropertyChanged("Format");
					this.OnFormatChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Height", DbType="Int")]
		public System.Nullable<int> Height
		{
			get
			{
				return this._Height;
			}
			set
			{
				// Comparing nullable values treats null and null as equal, and null and 5 as
				// different. Clearing an already empty Height therefore raises nothing.
				if ((this._Height != value))
				{
					this.OnHeightChanging(value);
					this.SendPropertyChanging();
					this._Height = value;
					this.SendPropertyChanged("Height");
					this.OnHeightChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Width", DbType="Int")]
		public System.Nullable<int> Width
		{
			get
			{
				return this._Width;
			}
			set
			{
				if ((this._Width != value))
				{
					this.OnWidthChanging(value);
					this.SendPropertyChanging();
					this._Width = value;
					this.SendPropertyChanged("Width");
					this.OnWidthChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DPI", DbType="Int")]
		public System.Nullable<int> DPI
		{
			get
			{
				return this._DPI;
			}
			set
			{
				if ((this._DPI != value))
				{
					this.OnDPIChanging(value);
					this.SendPropertyChanging();
					this._DPI = value;
					this.SendPropertyChanged("DPI");
					this.OnDPIChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_KeepAspectRatio", DbType="TinyInt NOT NULL")]
		public byte KeepAspectRatio
		{
			get
			{
				return this._KeepAspectRatio;
			}
			set
			{
				if ((this._KeepAspectRatio != value))
				{
					this.OnKeepAspectRatioChanging(value);
					this.SendPropertyChanging();
					this._KeepAspectRatio = value;
					this.SendPropertyChanged("KeepAspectRatio");
					this.OnKeepAspectRatioChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SystemFormat", DbType="TinyInt")]
		public System.Nullable<byte> SystemFormat
		{
			get
			{
				return this._SystemFormat;
			}
			set
			{
				if ((this._SystemFormat != value))
				{
					this.OnSystemFormatChanging(value);
					this.SendPropertyChanging();
					this._SystemFormat = value;
					this.SendPropertyChanged("SystemFormat");
					this.OnSystemFormatChanged();
				}
			}
		}
		
		/// <summary>
		/// Nullable VarChar(255), so a null ICC profile is stored as NULL.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ICCProfile", DbType="VarChar(255)")]
		public string ICCProfile
		{
			get
			{
				return this._ICCProfile;
			}
			set
			{
				if ((this._ICCProfile != value))
				{
					this.OnICCProfileChanging(value);
					this.SendPropertyChanging();
					this._ICCProfile = value;
					this.SendPropertyChanged("ICCProfile");
					this.OnICCProfileChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UnsharpMask", DbType="Bit NOT NULL")]
		public bool UnsharpMask
		{
			get
			{
				return this._UnsharpMask;
			}
			set
			{
				if ((this._UnsharpMask != value))
				{
					this.OnUnsharpMaskChanging(value);
					this.SendPropertyChanging();
					this._UnsharpMask = value;
					this.SendPropertyChanged("UnsharpMask");
					this.OnUnsharpMaskChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CompressionQuality", DbType="Int NOT NULL")]
		public int CompressionQuality
		{
			get
			{
				return this._CompressionQuality;
			}
			set
			{
				if ((this._CompressionQuality != value))
				{
					this.OnCompressionQualityChanging(value);
					this.SendPropertyChanging();
					this._CompressionQuality = value;
					this.SendPropertyChanged("CompressionQuality");
					this.OnCompressionQualityChanged();
				}
			}
		}
		
		/// <summary>
		/// Decimal(18,6) keeps six places after the point. For example, 4/3 is stored as 1.333333.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AspectRatio", DbType="Decimal(18,6) NOT NULL")]
		public decimal AspectRatio
		{
			get
			{
				return this._AspectRatio;
			}
			set
			{
				if ((this._AspectRatio != value))
				{
					this.OnAspectRatioChanging(value);
					this.SendPropertyChanging();
					this._AspectRatio = value;
					this.SendPropertyChanged("AspectRatio");
					this.OnAspectRatioChanged();
				}
			}
		}
		
		/// <summary>
		/// Both ThisKey and OtherKey are ConversionFormatId, so the set holds the child rows whose
		/// ConversionFormatId equals this row's.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_ConversionFormat_IS_AlbumIdentityConversionFormatsViewRight", Storage="_IS_AlbumIdentityConversionFormatsViewRights", ThisKey="ConversionFormatId", OtherKey="ConversionFormatId")]
		public EntitySet<IS_AlbumIdentityConversionFormatsViewRight> IS_AlbumIdentityConversionFormatsViewRights
		{
			get
			{
				return this._IS_AlbumIdentityConversionFormatsViewRights;
			}
			set
			{
				// Assign replaces the contents of the existing set instead of the field itself.
				// The attach and detach callbacks set up in the constructor therefore stay in
				// force.
				this._IS_AlbumIdentityConversionFormatsViewRights.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This is raised before the field is overwritten, so a listener can still read the old
		/// value.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// PropertyChanging is raised on this format before the child's reference is pointed at it,
		/// so the format is reported as changing too.
		/// </summary>
		private void attach_IS_AlbumIdentityConversionFormatsViewRights(IS_AlbumIdentityConversionFormatsViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_ConversionFormat = this;
		}
		
		private void detach_IS_AlbumIdentityConversionFormatsViewRights(IS_AlbumIdentityConversionFormatsViewRight entity)
		{
			this.SendPropertyChanging();
			// Clears the child's back-reference once the child is removed from the set.
			entity.IS_ConversionFormat = null;
		}
	}
}
