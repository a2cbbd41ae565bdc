using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// List of converted images
	/// </summary>
	public class ConvertedDataObjectList : CollectionBase
	{
		#region Properties

		#region public
		public ConvertedDataObject this[int i]
		{
			get{ return (ConvertedDataObject)List[i]; }
			set{ List[i]=value; }
		}
		#endregion

		#endregion

		#region methods

		#region public
		public ConvertedDataObjectList()
		{
		}

		public int Add(ConvertedDataObject convertedDataObject)
		{
			return List.Add( convertedDataObject ) ;
		}

		public void Remove(ConvertedDataObject convertedDataObject)
		{
			List.Remove( convertedDataObject );
		}

		public int GetIndex(ConvertedDataObject convertedDataObject )
		{
			for( int i = 0; i < Count; i++)
			{
				if(this[i] == convertedDataObject)
				{
					return i;
				}
			}
			return -1;

		}

		public void Insert(int index, ConvertedDataObject convertedDataObject)
		{
			List.Insert(index, convertedDataObject);
		}
		#endregion
		#region "CollectionBase Events"

		protected override void OnInsert( int index, object value )
		{
			if( !( value is ConvertedDataObject ) )
				throw new ArgumentException( "value must be of type ConvertedDataObject.", "value" );
		}
		protected override void OnRemove( int index, object value ) 
		{
			if( !( value is ConvertedDataObject) )
				throw new ArgumentException( "value must be of type ConvertedDataObject.", "value" );
		}
		protected override void OnSet( int index, object oldValue, object newValue ) 
		{
			if( !( newValue is ConvertedDataObject ) )
				throw new ArgumentException( "newValue must be of type ConvertedDataObject.", "newValue" );
		}

		protected override void OnValidate( object value ) 
		{
			if( !( value is ConvertedDataObject ) )
				throw new ArgumentException( "value must be of type ConvertedDataObject." );
		}
		#endregion

		#endregion
	}
}
