/*
 * Keeps a list of IVConversionFormat items on CollectionBase, turning away any other type through
 * its OnInsert, OnRemove, OnSet and OnValidate hooks. Items can be looked up by position or by
 * name, ignoring case. The second constructor wraps each ConversionFormat of a
 * ConversionFormatList with the same fileId. The methods that change the list are internal, so
 * outside the assembly it can only be read.
 */
using System;
using System.Collections;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	public class IVConversionFormatCollection : CollectionBase
	{
		#region Properties

		public IVConversionFormat this[int i]
		{
			get { return (IVConversionFormat)this.List[i]; }
		}

		/// <summary>
		/// Lowercases both names and returns the first match in list order, or null when nothing
		/// matches; for example "Thumb" finds an item named "THUMB".
		/// </summary>
		public IVConversionFormat this[string name]
		{
			get
			{
				foreach( IVConversionFormat conversionFormat in this.List )
				{
					if( conversionFormat.Name.ToLower().Equals( name.ToLower() ) )
					{
						return conversionFormat;
					}
				}
				return null;
			}
		}

		#endregion

		#region Constructors

		internal IVConversionFormatCollection()
		{
		}

		/// <summary>
		/// Adds the items in the order the source list gives them, so a position here matches a
		/// position in conversionFormatList.
		/// </summary>
		internal IVConversionFormatCollection( ConversionFormatList conversionFormatList , int fileId )
		{
			foreach( ConversionFormat conversionFormat in conversionFormatList )
			{
				Add( new IVConversionFormat( conversionFormat, fileId ) );
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// List.Add goes through OnValidate and OnInsert first, so a wrong type throws
		/// ArgumentException and the list is not changed.
		/// </summary>
		internal int Add( IVConversionFormat conversionFormat )
		{
			return this.List.Add( conversionFormat );
		}

		internal void Remove( IVConversionFormat conversionFormat )
		{
			this.List.Remove( conversionFormat );
		}

		/// <summary>
		/// Scans from index 0 and returns the first position whose item is == to conversionFormat,
		/// or -1 when there is none.
		/// </summary>
		internal int GetIndex( IVConversionFormat conversionFormat )
		{
			for( int i = 0; i < this.Count; i++ )
			{
				if( this[i] == conversionFormat )
				{
					return i;
				}
			}
			return -1;
		}

		internal void Insert( int index, IVConversionFormat conversionFormat )
		{
			this.List.Insert( index, conversionFormat );
		}

		protected override void OnInsert( int index, object value )
		{
			if( !( value is IVConversionFormat ) )
			{
				throw new ArgumentException( "value must be of type IVConversionFormat.", "value" );
			}
		}

		protected override void OnRemove( int index, object value )
		{
			if( !( value is IVConversionFormat ) )
			{
				throw new ArgumentException( "value must be of type IVConversionFormat.", "value" );
			}
		}

		protected override void OnSet( int index, object oldValue, object newValue )
		{
			if( !( newValue is IVConversionFormat ) )
			{
				throw new ArgumentException( "newValue must be of type IVConversionFormat.", "newValue" );
			}
		}

		protected override void OnValidate( object value )
		{
			if( !( value is IVConversionFormat ) )
			{
				throw new ArgumentException( "value must be of type IVConversionFormat." );
			}
		}

		#endregion
	}
}
