/*
 * Maps one row of dbo.IS_AlbumConversionFormats, which pairs an album id with a conversion format
 * id. The two columns together form the composite primary key, so each pair is one row. Each
 * setter first compares the new value with the stored one and does nothing when they are equal.
 * Otherwise it calls the partial Changing hook, raises PropertyChanging, stores the value, raises
 * PropertyChanged with the property name, and then calls the partial Changed hook.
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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.IS_AlbumConversionFormats")]
	public partial class IS_AlbumConversionFormat : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single shared instance with an empty property name is raised for every
		/// PropertyChanging event, so no allocation is made per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Album_id;
		
		private int _ConversionFormatId;

    #region Extensibility Method Definitions
    partial void OnCreated();
    partial void OnAlbum_idChanging(int value);
    partial void OnAlbum_idChanged();
    partial void OnConversionFormatIdChanging(int value);
    partial void OnConversionFormatIdChanged();
    #endregion

		public IS_AlbumConversionFormat()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Album_id", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int Album_id
		{
			get
			{
				return this._Album_id;
			}
			set
			{
				// Assigning the value already held raises no events and calls no hooks, so the
				// entity is not reported as changed.
				if ((this._Album_id != value))
				{
					this.OnAlbum_idChanging(value);
					this.SendPropertyChanging();
					this._Album_id = value;
					this.SendPropertyChanged("Album_id");
					this.OnAlbum_idChanged();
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
					this.OnConversionFormatIdChanging(value);
					this.SendPropertyChanging();
					this._ConversionFormatId = value;
					this.SendPropertyChanged("ConversionFormatId");
					this.OnConversionFormatIdChanged();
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
}
