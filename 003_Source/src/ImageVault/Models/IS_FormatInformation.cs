/*
 * Maps one row of dbo.IS_FormatInformations, which holds format details for a single data object.
 * The details are format, width, height, file size, depth, resolution, color space, extension and
 * two optional bit flags. Its primary key DataObject_id is also the link to IS_DataObject. The
 * database does not generate it; it is filled in when the IS_DataObject reference is assigned.
 * Setters raise PropertyChanging before and PropertyChanged after each real change, and this
 * reference setter and IS_DataObject.IS_FormatInformation call each other so both ends of the
 * one-to-one link stay paired.
 */
namespace ImageVault.Models
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_FormatInformations")]
	public class IS_FormatInformation : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// This is the primary key and also the link to the data object, so at most one format row
		/// can exist per data object id.
		/// </summary>
		private int _DataObject_id;

		private string _Format;

		private System.Nullable<int> _Width;

		private System.Nullable<int> _Height;

		private System.Nullable<long> _FileSize;

		private string _Depth;

		private System.Nullable<int> _Resolution;

		private string _ColorSpace;

		private string _Extension;

		private System.Nullable<bool> _Drawable;

		private System.Nullable<bool> _ContainsColorProfile;

		private EntityRef<IS_DataObject> _IS_DataObject;

		public IS_FormatInformation()
		{
			this._IS_DataObject = default(EntityRef<IS_DataObject>);
		}
		
		/// <summary>
		/// It is not IsDbGenerated, so before insert the value must come from the caller or from
		/// assigning IS_DataObject; if left unset it is 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataObject_id", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int DataObject_id
		{
			get
			{
				return this._DataObject_id;
			}
			set
			{
				if ((this._DataObject_id != value))
				{
					// After the data object reference is loaded or assigned, the key can change
					// only through IS_DataObject, which keeps the primary key and the linked
					// object the same.
					if (this._IS_DataObject.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._DataObject_id = value;
					this.SendPropertyChanged("DataObject_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Format", DbType="VarChar(50)")]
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
					this.SendPropertyChanging();
					this._Format = value;
					this.SendPropertyChanged("Format");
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
					this.SendPropertyChanging();
					this._Width = value;
					this.SendPropertyChanged("Width");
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
				if ((this._Height != value))
				{
					this.SendPropertyChanging();
					this._Height = value;
					this.SendPropertyChanged("Height");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FileSize", DbType="BigInt")]
		public System.Nullable<long> FileSize
		{
			// Stored as a 64-bit BigInt, so sizes above int's 2,147,483,647 fit; the value may
			// also be null.
			get
			{
				return this._FileSize;
			}
			set
			{
				if ((this._FileSize != value))
				{
					this.SendPropertyChanging();
					this._FileSize = value;
					this.SendPropertyChanged("FileSize");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Depth", DbType="VarChar(50)")]
		public string Depth
		{
			get
			{
				return this._Depth;
			}
			set
			{
				if ((this._Depth != value))
				{
					this.SendPropertyChanging();
					this._Depth = value;
					this.SendPropertyChanged("Depth");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Resolution", DbType="Int")]
		public System.Nullable<int> Resolution
		{
			get
			{
				return this._Resolution;
			}
			set
			{
				if ((this._Resolution != value))
				{
					this.SendPropertyChanging();
					this._Resolution = value;
					this.SendPropertyChanged("Resolution");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ColorSpace", DbType="VarChar(50)")]
		public string ColorSpace
		{
			get
			{
				return this._ColorSpace;
			}
			set
			{
				if ((this._ColorSpace != value))
				{
					this.SendPropertyChanging();
					this._ColorSpace = value;
					this.SendPropertyChanged("ColorSpace");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Extension", DbType="VarChar(50)")]
		public string Extension
		{
			get
			{
				return this._Extension;
			}
			set
			{
				if ((this._Extension != value))
				{
					this.SendPropertyChanging();
					this._Extension = value;
					this.SendPropertyChanged("Extension");
				}
			}
		}
		
		/// <summary>
		/// Bit columns map to bool?, which has three states: true, false and null. Writing null
		/// over false raises the events, because the two compare unequal.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Drawable", DbType="Bit")]
		public System.Nullable<bool> Drawable
		{
			get
			{
				return this._Drawable;
			}
			set
			{
				if ((this._Drawable != value))
				{
					this.SendPropertyChanging();
					this._Drawable = value;
					this.SendPropertyChanged("Drawable");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContainsColorProfile", DbType="Bit")]
		public System.Nullable<bool> ContainsColorProfile
		{
			get
			{
				return this._ContainsColorProfile;
			}
			set
			{
				if ((this._ContainsColorProfile != value))
				{
					this.SendPropertyChanging();
					this._ContainsColorProfile = value;
					this.SendPropertyChanged("ContainsColorProfile");
				}
			}
		}
		
		/// <summary>
		/// This side owns the key. Unlike IS_DataObject.IS_FormatInformation, this setter writes
		/// DataObject_id as well as the reference.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_DataObject_IS_FormatInformation", Storage="_IS_DataObject", ThisKey="DataObject_id", OtherKey="DataObject_id", IsForeignKey=true)]
		public IS_DataObject IS_DataObject
		{
			get
			{
				return this._IS_DataObject.Entity;
			}
			set
			{
				IS_DataObject previousValue = this._IS_DataObject.Entity;
				if (((previousValue != value) 
							|| (this._IS_DataObject.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old data object is told. That
						// object's setter then calls back with null, finds null stored and stops,
						// so the mutual calls end after one round.
						this._IS_DataObject.Entity = null;
						previousValue.IS_FormatInformation = null;
					}
					this._IS_DataObject.Entity = value;
					if ((value != null))
					{
						// The data object's setter calls back with this row. By then this row is
						// already stored, so the call returns without further change.
						value.IS_FormatInformation = this;
						// The data object's id is copied as it is at this moment; for an object
						// not yet inserted that is 0. Example: linking to a data object whose
						// DataObject_id is 42 sets this row's key to 42.
						this._DataObject_id = value.DataObject_id;
					}
					else
					{
						// Detaching leaves the key at 0, the int default, because the primary key
						// cannot be null.
						this._DataObject_id = default(int);
					}
					this.SendPropertyChanged("IS_DataObject");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This runs before the field changes, with the same shared empty-name argument for every
		/// property.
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
	}
}
