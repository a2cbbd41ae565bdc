/*
 * Maps database tables to LINQ to SQL entity classes and exposes them through a DataContext whose
 * table properties are the starting points for queries. Each entity keeps its column values in
 * private fields. Every column setter raises PropertyChanging before it writes and PropertyChanged
 * after, which lets the context track edits to persist on SubmitChanges. Relationships are
 * EntitySet collections on the one side and EntityRef references on the foreign-key side. Setting
 * either end calls into the other, so both ends and the foreign-key field stay in step. Albums can
 * point to a parent album in the same table, which forms a tree.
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

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="ImageVault")]
	public partial class AlbumViewRightsDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// One AttributeMappingSource is shared by every context built with the shorter
		/// constructors, so the mapping attributes on these classes are read into one model rather
		/// than once per context.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		/// <summary>
		/// Takes its connection string from the application settings. The other constructors take a
		/// connection string, an open IDbConnection, or a different mapping source.
		/// </summary>
		public AlbumViewRightsDataContext() : 
				base(global::ImageVault.Properties.Settings.Default.ImageVaultConnectionString, mappingSource)
		{
			// OnCreated is a partial method, so if no other part of the class implements it, C#
			// removes this call entirely.
			OnCreated();
		}
		
		public AlbumViewRightsDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public AlbumViewRightsDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// A mapping source passed here replaces the shared attribute mapping for this context
		/// only. The entity classes keep their attributes either way.
		/// </summary>
		public AlbumViewRightsDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public AlbumViewRightsDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		/// <summary>
		/// GetTable returns the context's Table for the entity type. Queries composed on it run
		/// only when enumerated, and objects passed to its InsertOnSubmit are written on
		/// SubmitChanges.
		/// </summary>
		public System.Data.Linq.Table<IS_Album> IS_Albums
		{
			get
			{
				return this.GetTable<IS_Album>();
			}
		}
		
		public System.Data.Linq.Table<IS_AlbumIdentityConversionFormatsViewRight> IS_AlbumIdentityConversionFormatsViewRights
		{
			get
			{
				return this.GetTable<IS_AlbumIdentityConversionFormatsViewRight>();
			}
		}
		
		public System.Data.Linq.Table<IS_ImageMaxSize> IS_ImageMaxSizes
		{
			get
			{
				return this.GetTable<IS_ImageMaxSize>();
			}
		}
		
		public System.Data.Linq.Table<IS_DataObject> IS_DataObjects
		{
			get
			{
				return this.GetTable<IS_DataObject>();
			}
		}
		
		public System.Data.Linq.Table<IS_FormatInformation> IS_FormatInformations
		{
			get
			{
				return this.GetTable<IS_FormatInformation>();
			}
		}
		
		public System.Data.Linq.Table<IS_AlbumIdentityViewRight> IS_AlbumIdentityViewRights
		{
			get
			{
				return this.GetTable<IS_AlbumIdentityViewRight>();
			}
		}
		
		public System.Data.Linq.Table<IS_ConversionFormat> IS_ConversionFormats
		{
			get
			{
				return this.GetTable<IS_ConversionFormat>();
			}
		}
		
		public System.Data.Linq.Table<IS_AlbumConversionFormat> IS_AlbumConversionFormats
		{
			get
			{
				return this.GetTable<IS_AlbumConversionFormat>();
			}
		}
		
	    #region Extensibility Method Definitions
    /// <summary>
    /// Hook for extra set-up after construction. It runs last in every constructor.
    /// </summary>
    partial void OnCreated();
    #endregion
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_Albums")]
	public partial class IS_Album : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name is sent for every PropertyChanging
		/// event, so listeners learn that the entity is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Backing fields are written directly only by the setters and by the association setters
		/// below. The association setters skip the change events for the foreign-key column they
		/// update.
		/// </summary>
		private int _Album_id;
		
		private string _AlbumName;
		
		private byte _Personal;
		
		private string _AlbumDescription;
		
		private System.Nullable<System.DateTime> _CreatedDate;
		
		private System.Nullable<System.DateTime> _ChangedDate;
		
		private System.Nullable<int> _NotifyDaysBeforeArchive;
		
		private System.Nullable<int> _ParentAlbumId;
		
		private System.Nullable<byte> _HasOriginalFormat;
		
		private System.Nullable<long> _TotalPhysicalSize;
		
		private System.Nullable<int> _TotalFileCount;
		
		private System.Nullable<int> _Lft;
		
		private System.Nullable<int> _Rgt;
		
		private System.Nullable<long> _FileSizeRestriction;
		
		/// <summary>
		/// Child albums: those rows whose ParentAlbumId equals this album's Album_id.
		/// </summary>
		private EntitySet<IS_Album> _IS_Albums;
		
		private EntitySet<IS_DataObject> _IS_DataObjects;
		
		private EntitySet<IS_AlbumIdentityViewRight> _IS_AlbumIdentityViewRights;
		
		/// <summary>
		/// Parent album reference; the foreign-key side of the same self-association that
		/// _IS_Albums represents from the parent's end.
		/// </summary>
		private EntityRef<IS_Album> _IS_Album1;

    #region Extensibility Method Definitions
    /// <summary>
    /// Each ChangingX hook receives the proposed value before the field is written, and each
    /// ChangedX hook runs after the write and after PropertyChanged. Neither runs when the new
    /// value equals the current one.
    /// </summary>
    partial void OnCreated();
    partial void OnAlbum_idChanging(int value);
    partial void OnAlbum_idChanged();
    partial void OnAlbumNameChanging(string value);
    partial void OnAlbumNameChanged();
    partial void OnPersonalChanging(byte value);
    partial void OnPersonalChanged();
    partial void OnAlbumDescriptionChanging(string value);
    partial void OnAlbumDescriptionChanged();
    partial void OnCreatedDateChanging(System.Nullable<System.DateTime> value);
    partial void OnCreatedDateChanged();
    partial void OnChangedDateChanging(System.Nullable<System.DateTime> value);
    partial void OnChangedDateChanged();
    partial void OnNotifyDaysBeforeArchiveChanging(System.Nullable<int> value);
    partial void OnNotifyDaysBeforeArchiveChanged();
    partial void OnParentAlbumIdChanging(System.Nullable<int> value);
    partial void OnParentAlbumIdChanged();
    partial void OnHasOriginalFormatChanging(System.Nullable<byte> value);
    partial void OnHasOriginalFormatChanged();
    partial void OnTotalPhysicalSizeChanging(System.Nullable<long> value);
    partial void OnTotalPhysicalSizeChanged();
    partial void OnTotalFileCountChanging(System.Nullable<int> value);
    partial void OnTotalFileCountChanged();
    partial void OnLftChanging(System.Nullable<int> value);
    partial void OnLftChanged();
    partial void OnRgtChanging(System.Nullable<int> value);
    partial void OnRgtChanged();
    partial void OnFileSizeRestrictionChanging(System.Nullable<long> value);
    partial void OnFileSizeRestrictionChanged();
    partial void OnIS_Album1Changing(IS_Album value);
    partial void OnIS_Album1Changed();
    #endregion

		/// <summary>
		/// Each EntitySet gets attach and detach callbacks, so adding an entity to a collection
		/// sets its back-reference to this album and removing it clears that reference.
		/// </summary>
		public IS_Album()
		{
			this._IS_Albums = new EntitySet<IS_Album>(new Action<IS_Album>(this.attach_IS_Albums), new Action<IS_Album>(this.detach_IS_Albums));
			this._IS_DataObjects = new EntitySet<IS_DataObject>(new Action<IS_DataObject>(this.attach_IS_DataObjects), new Action<IS_DataObject>(this.detach_IS_DataObjects));
			this._IS_AlbumIdentityViewRights = new EntitySet<IS_AlbumIdentityViewRight>(new Action<IS_AlbumIdentityViewRight>(this.attach_IS_AlbumIdentityViewRights), new Action<IS_AlbumIdentityViewRight>(this.detach_IS_AlbumIdentityViewRights));
			// A default EntityRef has neither a loaded nor an assigned value. This is what lets
			// ParentAlbumId be set freely until the parent reference is first assigned.
			this._IS_Album1 = default(EntityRef<IS_Album>);
			OnCreated();
		}
		
		/// <summary>
		/// The database assigns this IDENTITY key. AutoSync.OnInsert reads it back after the
		/// insert, so a new album reads 0 here until SubmitChanges has run.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Album_id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Album_id
		{
			get
			{
				return this._Album_id;
			}
			set
			{
				// Setting the value already held does nothing: no events and no hooks. This keeps
				// unchanged assignments out of the change set.
				if ((this._Album_id != value))
				{
					this.OnAlbum_idChanging(value);
					// PropertyChanging is raised before the field is written, so the change
					// tracker can still take a copy of the original values at this point.
					this.SendPropertyChanging();
					this._Album_id = value;
					this.SendPropertyChanged("Album_id");
					this.OnAlbum_idChanged();
				}
			}
		}
		
		/// <summary>
		/// The setter checks neither null nor length. Only the mapping attribute declares the
		/// column as not nullable and at most 100 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AlbumName", DbType="VarChar(100) NOT NULL", CanBeNull=false)]
		public string AlbumName
		{
			get
			{
				return this._AlbumName;
			}
			set
			{
				if ((this._AlbumName != value))
				{
					this.OnAlbumNameChanging(value);
					this.SendPropertyChanging();
					this._AlbumName = value;
					this.SendPropertyChanged("AlbumName");
					this.OnAlbumNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Personal", DbType="TinyInt NOT NULL")]
		public byte Personal
		{
			get
			{
				return this._Personal;
			}
			set
			{
				if ((this._Personal != value))
				{
					this.OnPersonalChanging(value);
					this.SendPropertyChanging();
					this._Personal = value;
					this.SendPropertyChanged("Personal");
					this.OnPersonalChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AlbumDescription", DbType="VarChar(500)")]
		public string AlbumDescription
		{
			get
			{
				return this._AlbumDescription;
			}
			set
			{
				if ((this._AlbumDescription != value))
				{
					this.OnAlbumDescriptionChanging(value);
					this.SendPropertyChanging();
					this._AlbumDescription = value;
					this.SendPropertyChanged("AlbumDescription");
					this.OnAlbumDescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> CreatedDate
		{
			get
			{
				return this._CreatedDate;
			}
			set
			{
				// Nullable comparison treats two nulls as equal and null versus a value as
				// different. Setting null over null therefore raises nothing.
				if ((this._CreatedDate != value))
				{
					this.OnCreatedDateChanging(value);
					this.SendPropertyChanging();
					this._CreatedDate = value;
					this.SendPropertyChanged("CreatedDate");
					this.OnCreatedDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ChangedDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ChangedDate
		{
			get
			{
				return this._ChangedDate;
			}
			set
			{
				if ((this._ChangedDate != value))
				{
					this.OnChangedDateChanging(value);
					this.SendPropertyChanging();
					this._ChangedDate = value;
					this.SendPropertyChanged("ChangedDate");
					this.OnChangedDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NotifyDaysBeforeArchive", DbType="Int")]
		public System.Nullable<int> NotifyDaysBeforeArchive
		{
			get
			{
				return this._NotifyDaysBeforeArchive;
			}
			set
			{
				if ((this._NotifyDaysBeforeArchive != value))
				{
					this.OnNotifyDaysBeforeArchiveChanging(value);
					this.SendPropertyChanging();
					this._NotifyDaysBeforeArchive = value;
					this.SendPropertyChanged("NotifyDaysBeforeArchive");
					this.OnNotifyDaysBeforeArchiveChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ParentAlbumId", DbType="Int")]
		public System.Nullable<int> ParentAlbumId
		{
			get
			{
				return this._ParentAlbumId;
			}
			set
			{
				if ((this._ParentAlbumId != value))
				{
					// Once the parent reference has been loaded or assigned, the raw key may no
					// longer be changed, because it would disagree with IS_Album1. Change the
					// parent through IS_Album1 instead, which writes the key field itself.
					if (this._IS_Album1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnParentAlbumIdChanging(value);
					this.SendPropertyChanging();
					this._ParentAlbumId = value;
					this.SendPropertyChanged("ParentAlbumId");
					this.OnParentAlbumIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HasOriginalFormat", DbType="TinyInt")]
		public System.Nullable<byte> HasOriginalFormat
		{
			get
			{
				return this._HasOriginalFormat;
			}
			set
			{
				if ((this._HasOriginalFormat != value))
				{
					this.OnHasOriginalFormatChanging(value);
					this.SendPropertyChanging();
					this._HasOriginalFormat = value;
					this.SendPropertyChanged("HasOriginalFormat");
					this.OnHasOriginalFormatChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TotalPhysicalSize", DbType="BigInt")]
		public System.Nullable<long> TotalPhysicalSize
		{
			get
			{
				return this._TotalPhysicalSize;
			}
			set
			{
				if ((this._TotalPhysicalSize != value))
				{
					this.OnTotalPhysicalSizeChanging(value);
					this.SendPropertyChanging();
					this._TotalPhysicalSize = value;
					this.SendPropertyChanged("TotalPhysicalSize");
					this.OnTotalPhysicalSizeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TotalFileCount", DbType="Int")]
		public System.Nullable<int> TotalFileCount
		{
			get
			{
				return this._TotalFileCount;
			}
			set
			{
				if ((this._TotalFileCount != value))
				{
					this.OnTotalFileCountChanging(value);
					this.SendPropertyChanging();
					this._TotalFileCount = value;
					this.SendPropertyChanged("TotalFileCount");
					this.OnTotalFileCountChanged();
				}
			}
		}
		
		/// <summary>
		/// Lft and Rgt are plain nullable columns. Nothing in this class keeps them consistent with
		/// each other or with ParentAlbumId.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Lft", DbType="Int")]
		public System.Nullable<int> Lft
		{
			get
			{
				return this._Lft;
			}
			set
			{
				if ((this._Lft != value))
				{
					this.OnLftChanging(value);
					this.SendPropertyChanging();
					this._Lft = value;
					this.SendPropertyChanged("Lft");
					this.OnLftChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Rgt", DbType="Int")]
		public System.Nullable<int> Rgt
		{
			get
			{
				return this._Rgt;
			}
			set
			{
				if ((this._Rgt != value))
				{
					this.OnRgtChanging(value);
					this.SendPropertyChanging();
					this._Rgt = value;
					this.SendPropertyChanged("Rgt");
					this.OnRgtChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FileSizeRestriction", DbType="BigInt")]
		public System.Nullable<long> FileSizeRestriction
		{
			get
			{
				return this._FileSizeRestriction;
			}
			set
			{
				if ((this._FileSizeRestriction != value))
				{
					this.OnFileSizeRestrictionChanging(value);
					this.SendPropertyChanging();
					this._FileSizeRestriction = value;
					this.SendPropertyChanged("FileSizeRestriction");
					this.OnFileSizeRestrictionChanged();
				}
			}
		}
		
		/// <summary>
		/// Both ends of the self-association share the name IS_Album_IS_Album. That shared name
		/// pairs this collection with IS_Album1 on the child.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_Album", Storage="_IS_Albums", ThisKey="Album_id", OtherKey="ParentAlbumId")]
		public EntitySet<IS_Album> IS_Albums
		{
			get
			{
				return this._IS_Albums;
			}
			set
			{
				// Assign replaces the collection's contents. Each entity removed or added fires
				// the detach or attach callback, which updates that child's IS_Album1.
				this._IS_Albums.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_DataObject", Storage="_IS_DataObjects", ThisKey="Album_id", OtherKey="Album_id")]
		public EntitySet<IS_DataObject> IS_DataObjects
		{
			get
			{
				return this._IS_DataObjects;
			}
			set
			{
				this._IS_DataObjects.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_AlbumIdentityViewRight", Storage="_IS_AlbumIdentityViewRights", ThisKey="Album_id", OtherKey="Album_id")]
		public EntitySet<IS_AlbumIdentityViewRight> IS_AlbumIdentityViewRights
		{
			get
			{
				return this._IS_AlbumIdentityViewRights;
			}
			set
			{
				this._IS_AlbumIdentityViewRights.Assign(value);
			}
		}
		
		/// <summary>
		/// Foreign-key end of the parent link: ParentAlbumId on this row refers to Album_id on the
		/// parent.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_Album_IS_Album", Storage="_IS_Album1", ThisKey="ParentAlbumId", OtherKey="Album_id", IsForeignKey=true)]
		public IS_Album IS_Album1
		{
			get
			{
				return this._IS_Album1.Entity;
			}
			set
			{
				IS_Album previousValue = this._IS_Album1.Entity;
				// The second condition lets the first assignment on a fresh entity run even when
				// it is null. That run marks the reference as assigned, and ParentAlbumId's setter
				// refuses changes from then on.
				if (((previousValue != value) 
							|| (this._IS_Album1.HasLoadedOrAssignedValue == false)))
				{
					this.OnIS_Album1Changing(value);
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove. Remove calls detach_IS_Albums on
						// the old parent, which sets IS_Album1 to null again, and that re-entry
						// then meets an equal, already-assigned value and does nothing.
						this._IS_Album1.Entity = null;
						previousValue.IS_Albums.Remove(this);
					}
					// The reference is set before Add for the same reason. Add calls
					// attach_IS_Albums, which assigns this same parent back, and the guard above
					// turns that into a no-op instead of a loop.
					this._IS_Album1.Entity = value;
					if ((value != null))
					{
						value.IS_Albums.Add(this);
						// The key is copied as it stands at this moment. For example, a parent
						// loaded with Album_id 7 gives ParentAlbumId 7, while a parent not yet
						// inserted still has Album_id 0.
						this._ParentAlbumId = value.Album_id;
					}
					else
					{
						// Detaching from a parent makes ParentAlbumId null, so the album becomes a
						// root when saved.
						this._ParentAlbumId = default(Nullable<int>);
					}
					this.SendPropertyChanged("IS_Album1");
					this.OnIS_Album1Changed();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised by every column setter and by the attach and detach callbacks, always with the
		/// shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing event, this one allocates arguments per call and names the property
		/// that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Called by the _IS_Albums EntitySet when a child is added. Assigning the child's
		/// IS_Album1 runs the child's setter, which sets its ParentAlbumId to this album's id.
		/// </summary>
		private void attach_IS_Albums(IS_Album entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album1 = this;
		}
		
		/// <summary>
		/// Called on removal from _IS_Albums. Setting the child's parent to null makes its
		/// ParentAlbumId null.
		/// </summary>
		private void detach_IS_Albums(IS_Album entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album1 = null;
		}
		
		/// <summary>
		/// Called when a data object is added to _IS_DataObjects, and links the object back to this
		/// album through its IS_Album property.
		/// </summary>
		private void attach_IS_DataObjects(IS_DataObject entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album = this;
		}
		
		private void detach_IS_DataObjects(IS_DataObject entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album = null;
		}
		
		private void attach_IS_AlbumIdentityViewRights(IS_AlbumIdentityViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album = this;
		}
		
		private void detach_IS_AlbumIdentityViewRights(IS_AlbumIdentityViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_Album = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_AlbumIdentityConversionFormatsViewRights")]
	public partial class IS_AlbumIdentityConversionFormatsViewRight : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Same shared empty-name arguments as in IS_Album. A row of this table links one view
		/// right to one conversion format.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Both key fields together form the primary key, and each is also a foreign key to its own
		/// parent table.
		/// </summary>
		private int _AlbumIdentityViewRights_id;
		
		private int _ConversionFormatId;
		
		private EntityRef<IS_AlbumIdentityViewRight> _IS_AlbumIdentityViewRight;
		
		private EntityRef<IS_ConversionFormat> _IS_ConversionFormat;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnAlbumIdentityViewRights_idChanging(int value);
    partial void OnAlbumIdentityViewRights_idChanged();
    partial void OnConversionFormatIdChanging(int value);
    partial void OnConversionFormatIdChanged();
    partial void OnIS_AlbumIdentityViewRightChanging(IS_AlbumIdentityViewRight value);
    partial void OnIS_AlbumIdentityViewRightChanged();
    partial void OnIS_ConversionFormatChanging(IS_ConversionFormat value);
    partial void OnIS_ConversionFormatChanged();
    #endregion

		public IS_AlbumIdentityConversionFormatsViewRight()
		{
			this._IS_AlbumIdentityViewRight = default(EntityRef<IS_AlbumIdentityViewRight>);
			this._IS_ConversionFormat = default(EntityRef<IS_ConversionFormat>);
			OnCreated();
		}
		
		/// <summary>
		/// Part of a two-column primary key, not database-generated. For example, a view right with
		/// id 4 and a format with id 9 give the row (4, 9).
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AlbumIdentityViewRights_id", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int AlbumIdentityViewRights_id
		{
			get
			{
				return this._AlbumIdentityViewRights_id;
			}
			set
			{
				if ((this._AlbumIdentityViewRights_id != value))
				{
					// As in IS_Album.ParentAlbumId, the raw key is locked once the view-right
					// reference has been loaded or assigned.
					if (this._IS_AlbumIdentityViewRight.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnAlbumIdentityViewRights_idChanging(value);
					this.SendPropertyChanging();
					this._AlbumIdentityViewRights_id = value;
					this.SendPropertyChanged("AlbumIdentityViewRights_id");
					this.OnAlbumIdentityViewRights_idChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConversionFormatId", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
					if (this._IS_ConversionFormat.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnConversionFormatIdChanging(value);
					this.SendPropertyChanging();
					this._ConversionFormatId = value;
					this.SendPropertyChanged("ConversionFormatId");
					this.OnConversionFormatIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_AlbumIdentityViewRight_IS_AlbumIdentityConversionFormatsViewRight", Storage="_IS_AlbumIdentityViewRight", ThisKey="AlbumIdentityViewRights_id", OtherKey="AlbumIdentityViewRights_id", IsForeignKey=true)]
		public IS_AlbumIdentityViewRight IS_AlbumIdentityViewRight
		{
			get
			{
				return this._IS_AlbumIdentityViewRight.Entity;
			}
			set
			{
				// Reading Entity may trigger the deferred load of the current reference before the
				// comparison.
				IS_AlbumIdentityViewRight previousValue = this._IS_AlbumIdentityViewRight.Entity;
				if (((previousValue != value) 
							|| (this._IS_AlbumIdentityViewRight.HasLoadedOrAssignedValue == false)))
				{
					this.OnIS_AlbumIdentityViewRightChanging(value);
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Clearing the reference before Remove means that any callback coming back
						// from the old parent's collection finds the value already null.
						this._IS_AlbumIdentityViewRight.Entity = null;
						previousValue.IS_AlbumIdentityConversionFormatsViewRights.Remove(this);
					}
					// The reference is set before Add, so a callback from the new parent's
					// collection assigning this same parent again finds the same, already-assigned
					// value and does nothing.
					this._IS_AlbumIdentityViewRight.Entity = value;
					if ((value != null))
					{
						value.IS_AlbumIdentityConversionFormatsViewRights.Add(this);
						// The key copies the parent's id directly, which skips the key setter and
						// its lock check.
						this._AlbumIdentityViewRights_id = value.AlbumIdentityViewRights_id;
					}
					else
					{
						// Because the column is a non-nullable int, detaching sets the key to 0
						// rather than null.
						this._AlbumIdentityViewRights_id = default(int);
					}
					this.SendPropertyChanged("IS_AlbumIdentityViewRight");
					this.OnIS_AlbumIdentityViewRightChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_ConversionFormat_IS_AlbumIdentityConversionFormatsViewRight", Storage="_IS_ConversionFormat", ThisKey="ConversionFormatId", OtherKey="ConversionFormatId", IsForeignKey=true)]
		public IS_ConversionFormat IS_ConversionFormat
		{
			get
			{
				return this._IS_ConversionFormat.Entity;
			}
			set
			{
				IS_ConversionFormat previousValue = this._IS_ConversionFormat.Entity;
				if (((previousValue != value) 
							|| (this._IS_ConversionFormat.HasLoadedOrAssignedValue == false)))
				{
					this.OnIS_ConversionFormatChanging(value);
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._IS_ConversionFormat.Entity = null;
						previousValue.IS_AlbumIdentityConversionFormatsViewRights.Remove(this);
					}
					this._IS_ConversionFormat.Entity = value;
					if ((value != null))
					{
						value.IS_AlbumIdentityConversionFormatsViewRights.Add(this);
						// The format id is copied straight into the second key column, so together
						// with the view-right id it decides the row's primary key.
						this._ConversionFormatId = value.ConversionFormatId;
					}
					else
					{
						// Detaching sets the key to 0 because the column cannot hold null.
						this._ConversionFormatId = default(int);
					}
					this.SendPropertyChanged("IS_ConversionFormat");
					this.OnIS_ConversionFormatChanged();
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
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_ImageMaxSizes")]
	public partial class IS_ImageMaxSize : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// Shared empty-name arguments, as in the other entities.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Database-generated key. It is 0 on a new object until AutoSync.OnInsert reads back the
		/// IDENTITY value after insert.
		/// </summary>
		private int _MaxSizeId;
		
		/// <summary>
		/// The setter applies no range check, so zero and negative values are stored as given.
		/// </summary>
		private int _MaxSize;
		
		private EntitySet<IS_AlbumIdentityViewRight> _IS_AlbumIdentityViewRights;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnMaxSizeIdChanging(int value);
    partial void OnMaxSizeIdChanged();
    partial void OnMaxSizeChanging(int value);
    partial void OnMaxSizeChanged();
    #endregion

		public IS_ImageMaxSize()
		{
			// The attach and detach callbacks tie additions to and removals from this collection
			// to each view right's IS_ImageMaxSize reference.
			this._IS_AlbumIdentityViewRights = new EntitySet<IS_AlbumIdentityViewRight>(new Action<IS_AlbumIdentityViewRight>(this.attach_IS_AlbumIdentityViewRights), new Action<IS_AlbumIdentityViewRight>(this.detach_IS_AlbumIdentityViewRights));
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxSizeId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int MaxSizeId
		{
			get
			{
				return this._MaxSizeId;
			}
			set
			{
				if ((this._MaxSizeId != value))
				{
					this.OnMaxSizeIdChanging(value);
					this.SendPropertyChanging();
					this._MaxSizeId = value;
					this.SendPropertyChanged("MaxSizeId");
					this.OnMaxSizeIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxSize", DbType="Int NOT NULL")]
		public int MaxSize
		{
			get
			{
				return this._MaxSize;
			}
			set
			{
				if ((this._MaxSize != value))
				{
					this.OnMaxSizeChanging(value);
					this.SendPropertyChanging();
					this._MaxSize = value;
					this.SendPropertyChanged("MaxSize");
					this.OnMaxSizeChanged();
				}
			}
		}
		
		/// <summary>
		/// View rights whose MaxSizeId equals this row's MaxSizeId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="IS_ImageMaxSize_IS_AlbumIdentityViewRight", Storage="_IS_AlbumIdentityViewRights", ThisKey="MaxSizeId", OtherKey="MaxSizeId")]
		public EntitySet<IS_AlbumIdentityViewRight> IS_AlbumIdentityViewRights
		{
			get
			{
				return this._IS_AlbumIdentityViewRights;
			}
			set
			{
				// Assign replaces the whole set, and each entity removed or added goes through the
				// detach or attach callback below.
				this._IS_AlbumIdentityViewRights.Assign(value);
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
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Raises this object's changing event, then points the added view right at this max-size
		/// row.
		/// </summary>
		private void attach_IS_AlbumIdentityViewRights(IS_AlbumIdentityViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_ImageMaxSize = this;
		}
		
		/// <summary>
		/// On removal, the view right's IS_ImageMaxSize is set to null.
		/// </summary>
		private void detach_IS_AlbumIdentityViewRights(IS_AlbumIdentityViewRight entity)
		{
			this.SendPropertyChanging();
			entity.IS_ImageMaxSize = null;
		}
	}
}
