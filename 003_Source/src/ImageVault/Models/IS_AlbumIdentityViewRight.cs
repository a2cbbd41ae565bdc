/*
 * Maps one row of dbo.IS_AlbumIdentityViewRights to an object that LINQ to SQL can load, track and
 * save. Column properties hold the album id, identity type, identity name and an optional max size
 * id. Association properties link the row to its album, its image max size and a set of
 * conversion-format rows. Every setter that really changes a value raises PropertyChanging before
 * the write and PropertyChanged after it. Association setters also copy the key and update the
 * other side, and a key column cannot be set by hand once its reference is set.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_AlbumIdentityViewRights")]
	public class IS_AlbumIdentityViewRight : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared argument with an empty property name is reused for every PropertyChanging
		/// event, so listeners learn that this entity is about to change but not which member.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _AlbumIdentityViewRights_id;

		private int _Album_id;

		private int _IdentityTypeId;

		private string _IdentityName;

		private System.Nullable<int> _MaxSizeId;

		private EntitySet<IS_AlbumIdentityConversionFormatsViewRight> _IS_AlbumIdentityConversionFormatsViewRights;

		private EntityRef<IS_ImageMaxSize> _IS_ImageMaxSize;

		private EntityRef<IS_Album> _IS_Album;

		public IS_AlbumIdentityViewRight()
		{
			// The set gets callbacks that run when a child row is added or removed, so the child's
			// back reference is pointed at this row or cleared without the caller doing it.
			this._IS_AlbumIdentityConversionFormatsViewRights = new EntitySet<IS_AlbumIdentityConversionFormatsViewRight>(new Action<IS_AlbumIdentityConversionFormatsViewRight>(this.attach_IS_AlbumIdentityConversionFormatsViewRights), new Action<IS_AlbumIdentityConversionFormatsViewRight>(this.detach_IS_AlbumIdentityConversionFormatsViewRights));
			// Both references start neither loaded nor assigned, so the key setters below are
			// allowed until a reference is set, and the first assignment of each reference always
			// goes through.
			this._IS_ImageMaxSize = default(EntityRef<IS_ImageMaxSize>);
			this._IS_Album = default(EntityRef<IS_Album>);
		}
		
		/// <summary>
		/// The database fills this identity on insert and AutoSync.OnInsert reads it back, so
		/// before the first submit it is still 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AlbumIdentityViewRights_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int AlbumIdentityViewRights_id
		{
			get
			{
				return this._AlbumIdentityViewRights_id;
			}
			set
			{
				// Events fire only on a real change; writing the same id again is silent. Every
				// column setter below uses the same guard.
				if ((this._AlbumIdentityViewRights_id != value))
				{
					this.SendPropertyChanging();
					this._AlbumIdentityViewRights_id = value;
					this.SendPropertyChanged("AlbumIdentityViewRights_id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Album_id", DbType="Int NOT NULL")]
		public int Album_id
		{
			get
			{
				return this._Album_id;
			}
			set
			{
				if ((this._Album_id != value))
				{
					// Once the album reference is loaded or assigned, the id must change through
					// IS_Album. Changing the raw id would make it name a different album than the
					// reference, so it throws.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IdentityTypeId", DbType="Int NOT NULL")]
		public int IdentityTypeId
		{
			get
			{
				return this._IdentityTypeId;
			}
			set
			{
				if ((this._IdentityTypeId != value))
				{
					this.SendPropertyChanging();
					this._IdentityTypeId = value;
					this.SendPropertyChanged("IdentityTypeId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IdentityName", DbType="NVarChar(255) NOT NULL", CanBeNull=false)]
		public string IdentityName
		{
			get
			{
				return this._IdentityName;
			}
			set
			{
				// String != compares text, so assigning an equal string from another instance
				// raises nothing. The NVarChar(255) size is only declared in the mapping; the
				// setter stores whatever it is given.
				if ((this._IdentityName != value))
				{
					this.SendPropertyChanging();
					this._IdentityName = value;
					this.SendPropertyChanged("IdentityName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxSizeId", DbType="Int")]
		public System.Nullable<int> MaxSizeId
		{
			get
			{
				return this._MaxSizeId;
			}
			set
			{
				if ((this._MaxSizeId != value))
				{
					// Same rule as Album_id: once the max size reference is set, change it through
					// IS_ImageMaxSize.
					if (this._IS_ImageMaxSize.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._MaxSizeId = value;
					this.SendPropertyChanged("MaxSizeId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_AlbumIdentityViewRight_IS_AlbumIdentityConversionFormatsViewRight", Storage="_IS_AlbumIdentityConversionFormatsViewRights", ThisKey="AlbumIdentityViewRights_id", OtherKey="AlbumIdentityViewRights_id")]
		public EntitySet<IS_AlbumIdentityConversionFormatsViewRight> IS_AlbumIdentityConversionFormatsViewRights
		{
			get
			{
				return this._IS_AlbumIdentityConversionFormatsViewRights;
			}
			set
			{
				this._IS_AlbumIdentityConversionFormatsViewRights.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_ImageMaxSize_IS_AlbumIdentityViewRight", Storage="_IS_ImageMaxSize", ThisKey="MaxSizeId", OtherKey="MaxSizeId", IsForeignKey=true)]
		public IS_ImageMaxSize IS_ImageMaxSize
		{
			get
			{
				return this._IS_ImageMaxSize.Entity;
			}
			set
			{
				IS_ImageMaxSize previousValue = this._IS_ImageMaxSize.Entity;
				// The second condition lets a first assignment through even when it equals the
				// current value, so the reference becomes assigned and the key gets synced.
				if (((previousValue != value) 
							|| (this._IS_ImageMaxSize.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is nulled before the old max size is told, so a call back
						// into this setter during the removal sees nothing to change.
						this._IS_ImageMaxSize.Entity = null;
						previousValue.IS_AlbumIdentityViewRights.Remove(this);
					}
					this._IS_ImageMaxSize.Entity = value;
					if ((value != null))
					{
						value.IS_AlbumIdentityViewRights.Add(this);
						// The key is copied from the new max size. Assigning null instead sets
						// MaxSizeId to null, leaving the row with no max size.
						this._MaxSizeId = value.MaxSizeId;
					}
					else
					{
						this._MaxSizeId = default(Nullable<int>);
					}
					this.SendPropertyChanged("IS_ImageMaxSize");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_AlbumIdentityViewRight", Storage="_IS_Album", ThisKey="Album_id", OtherKey="Album_id", IsForeignKey=true)]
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
						previousValue.IS_AlbumIdentityViewRights.Remove(this);
					}
					this._IS_Album.Entity = value;
					if ((value != null))
					{
						value.IS_AlbumIdentityViewRights.Add(this);
						this._Album_id = value.Album_id;
					}
					else
					{
						// Album_id is a plain int, so removing the album sets it to 0 rather than
						// null.
						this._Album_id = default(int);
					}
					this.SendPropertyChanged("IS_Album");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// This runs before any field is written, so a listener such as a change tracker still sees
		/// the old values.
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
		/// The EntitySet calls this when a row is added. It raises PropertyChanging on this row and
		/// points the child's reference back at it.
		/// </summary>
		private void attach_IS_AlbumIdentityConversionFormatsViewRights(IS_AlbumIdentityConversionFormatsViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_AlbumIdentityViewRight = this;
		}
		
		/// <summary>
		/// On removal the child's reference is set to null, which leaves that child with no parent
		/// view right.
		/// </summary>
		private void detach_IS_AlbumIdentityConversionFormatsViewRights(IS_AlbumIdentityConversionFormatsViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_AlbumIdentityViewRight = null;
		}
	}
}
