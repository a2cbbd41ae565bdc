/*
 * Maps one row of dbo.IS_DataObjects to a tracked object. The row holds a database-assigned id, an
 * optional album, the user name and time it was added, a path, type, name, two thumbnail ids, a
 * flag and two optional archive dates. It links to at most one IS_Album through Album_id, and to
 * at most one IS_FormatInformation, whose own key refers back to DataObject_id. Column setters
 * raise PropertyChanging and then PropertyChanged only when the value differs. Association setters
 * also update the album's IS_DataObjects collection or the format row's IS_DataObject reference,
 * so both ends of each link agree.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_DataObjects")]
	public class IS_DataObject : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared by every PropertyChanging event on this type; its empty name tells listeners only
		/// that some property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DataObject_id;

		/// <summary>
		/// Nullable, so a data object may belong to no album; clearing IS_Album sets this to null.
		/// </summary>
		private System.Nullable<int> _Album_id;

		private string _Username;

		private System.DateTime _DateAdded;

		private string _Path;

		private int _Type_id;

		private string _Name;

		private System.Nullable<int> _SmallThumbnail_id;

		private System.Nullable<int> _LargeThumbnail_id;

		private int _Flag;

		private System.Nullable<System.DateTime> _ArchivedBeforeDate;

		private System.Nullable<System.DateTime> _ArchivedAfterDate;

		private EntityRef<IS_FormatInformation> _IS_FormatInformation;

		private EntityRef<IS_Album> _IS_Album;

		public IS_DataObject()
		{
			this._IS_FormatInformation = default(EntityRef<IS_FormatInformation>);
			this._IS_Album = default(EntityRef<IS_Album>);
		}
		
		/// <summary>
		/// The database assigns this identity on insert. Until then it stays 0, and 0 is what a
		/// format row copies if it is linked before the insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataObject_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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
					this.SendPropertyChanging();
					this._DataObject_id = value;
					this.SendPropertyChanged("DataObject_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Album_id", DbType="Int")]
		public System.Nullable<int> Album_id
		{
			get
			{
				return this._Album_id;
			}
			set
			{
				if ((this._Album_id != value))
				{
					// Once the album reference is loaded or assigned, this throws on any change of
					// the raw key. Change IS_Album instead so the key and the reference stay
					// matched.
					if (this._IS_Album.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._Album_id = value;
					this.SendPropertyChanged("Album_id");
				}
			}
		}
		
		/// <summary>
		/// The NOT NULL rule and the 255 size are declared only in the mapping; the setter stores
		/// whatever it is given, null included.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Username", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string Username
		{
			get
			{
				return this._Username;
			}
			set
			{
				if ((this._Username != value))
				{
					this.SendPropertyChanging();
					this._Username = value;
					this.SendPropertyChanged("Username");
				}
			}
		}
		
		/// <summary>
		/// DateTime is a value type, so a row that is never given a date keeps DateTime.MinValue.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateAdded", DbType="DateTime NOT NULL")]
		public System.DateTime DateAdded
		{
			get
			{
				return this._DateAdded;
			}
			set
			{
				if ((this._DateAdded != value))
				{
					this.SendPropertyChanging();
					this._DateAdded = value;
					this.SendPropertyChanged("DateAdded");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Path", DbType="VarChar(255)")]
		public string Path
		{
			get
			{
				return this._Path;
			}
			set
			{
				if ((this._Path != value))
				{
					this.SendPropertyChanging();
					this._Path = value;
					this.SendPropertyChanged("Path");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type_id", DbType="Int NOT NULL")]
		public int Type_id
		{
			get
			{
				return this._Type_id;
			}
			set
			{
				if ((this._Type_id != value))
				{
					this.SendPropertyChanging();
					this._Type_id = value;
					this.SendPropertyChanged("Type_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="VarChar(50)")]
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
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		/// <summary>
		/// Both thumbnail ids are plain columns with no association in this class. Unlike Album_id,
		/// they can be changed at any time without a guard.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SmallThumbnail_id", DbType="Int")]
		public System.Nullable<int> SmallThumbnail_id
		{
			get
			{
				return this._SmallThumbnail_id;
			}
			set
			{
				if ((this._SmallThumbnail_id != value))
				{
					this.SendPropertyChanging();
					this._SmallThumbnail_id = value;
					this.SendPropertyChanged("SmallThumbnail_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LargeThumbnail_id", DbType="Int")]
		public System.Nullable<int> LargeThumbnail_id
		{
			get
			{
				return this._LargeThumbnail_id;
			}
			set
			{
				if ((this._LargeThumbnail_id != value))
				{
					this.SendPropertyChanging();
					this._LargeThumbnail_id = value;
					this.SendPropertyChanged("LargeThumbnail_id");
				}
			}
		}
		
		/// <summary>
		/// Stored as a plain int; the setter gives it no meaning and no range.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Flag", DbType="Int NOT NULL")]
		public int Flag
		{
			get
			{
				return this._Flag;
			}
			set
			{
				if ((this._Flag != value))
				{
					this.SendPropertyChanging();
					this._Flag = value;
					this.SendPropertyChanged("Flag");
				}
			}
		}
		
		/// <summary>
		/// Both archive dates are optional. Null and a date compare unequal, so writing null over a
		/// date raises the events, while null over null does not.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArchivedBeforeDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ArchivedBeforeDate
		{
			get
			{
				return this._ArchivedBeforeDate;
			}
			set
			{
				if ((this._ArchivedBeforeDate != value))
				{
					this.SendPropertyChanging();
					this._ArchivedBeforeDate = value;
					this.SendPropertyChanged("ArchivedBeforeDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArchivedAfterDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ArchivedAfterDate
		{
			get
			{
				return this._ArchivedAfterDate;
			}
			set
			{
				if ((this._ArchivedAfterDate != value))
				{
					this.SendPropertyChanging();
					this._ArchivedAfterDate = value;
					this.SendPropertyChanged("ArchivedAfterDate");
				}
			}
		}
		
		/// <summary>
		/// This side of the one-to-one link holds no key (IsForeignKey=false, IsUnique=true). The
		/// format row's DataObject_id points here, so this setter never writes a key field, only
		/// the other side's reference.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_DataObject_IS_FormatInformation", Storage="_IS_FormatInformation", ThisKey="DataObject_id", OtherKey="DataObject_id", IsUnique=true, IsForeignKey=false)]
		public IS_FormatInformation IS_FormatInformation
		{
			get
			{
				return this._IS_FormatInformation.Entity;
			}
			set
			{
				IS_FormatInformation previousValue = this._IS_FormatInformation.Entity;
				if (((previousValue != value) 
							|| (this._IS_FormatInformation.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference must be cleared before the old format row is told. That
						// row's IS_DataObject setter calls back here with null, finds null already
						// stored in a reference marked assigned, and returns, which ends the
						// mutual calls.
						this._IS_FormatInformation.Entity = null;
						previousValue.IS_DataObject = null;
					}
					this._IS_FormatInformation.Entity = value;
					if ((value != null))
					{
						// The new format row then points back at this object and copies its
						// DataObject_id into its own key. Its call back here finds the same row
						// already stored and stops.
						value.IS_DataObject = this;
					}
					this.SendPropertyChanged("IS_FormatInformation");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_DataObject", Storage="_IS_Album", ThisKey="Album_id", OtherKey="Album_id", IsForeignKey=true)]
		public IS_Album IS_Album
		{
			get
			{
				return this._IS_Album.Entity;
			}
			set
			{
				IS_Album previousValue = this._IS_Album.Entity;
				if (((previousValue != value) 
							|| (this._IS_Album.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._IS_Album.Entity = null;
						// The reference is nulled first, so any call back into this setter while
						// the old album drops this object sees no change.
						previousValue.IS_DataObjects.Remove(this);
					}
					this._IS_Album.Entity = value;
					if ((value != null))
					{
						value.IS_DataObjects.Add(this);
						// The key is copied from the new album, so the stored column matches the
						// reference; with no album it becomes null.
						this._Album_id = value.Album_id;
					}
					else
					{
						this._Album_id = default(Nullable<int>);
					}
					this.SendPropertyChanged("IS_Album");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new argument carrying the property name is built each time, unlike the shared one used
		/// for PropertyChanging.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
