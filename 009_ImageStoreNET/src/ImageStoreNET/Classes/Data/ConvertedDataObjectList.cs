/*
 * Keeps a typed list of ConvertedDataObject items. When built with hashed set to true, it also
 * keeps a Hashtable index for lookup by conversion format id plus data object id. The completion
 * hooks keep that index in step with inserts, removals, replacements and clears. Without the
 * index, lookups scan the list. Type checks use is, so subclasses are accepted.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// List of converted images
	/// </summary>
	public class ConvertedDataObjectList : CollectionBase
	{
		// Index of the list on ConversionFormatId and DataObjectId, kept when the list is hashed
		private Hashtable _hash;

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

		/// <summary>
		/// A list that also keeps an index for GetHashedConvertedObject if hashed is true.
		/// </summary>
		public ConvertedDataObjectList(bool hashed)
		{
			if( hashed )
			{
				_hash = new Hashtable();
			}
		}

		/// <summary>
		/// Returns the converted image of a data object in a conversion format, or null.
		/// </summary>
		public ConvertedDataObject GetHashedConvertedObject(int conversionFormatId, int dataObjectId)
		{
			if( _hash != null )
			{
				// With an index, the lookup is a single hash read that yields null when the key is
				// absent. Ids changed on an item after it was added are not reflected in the
				// index.
				return (ConvertedDataObject)_hash[GetHashKey(conversionFormatId, dataObjectId)];
			}
			// Unhashed lists return the first item matching both ids.
			foreach( ConvertedDataObject convertedDataObject in List )
			{
				if( convertedDataObject.ConversionFormatId == conversionFormatId && convertedDataObject.DataObjectId == dataObjectId )
				{
					return convertedDataObject;
				}
			}
			return null;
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
				// Matches by reference, not by ids.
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

		#region private
		private static string GetHashKey(int conversionFormatId, int dataObjectId)
		{
			// Joins the two ids with a comma to form one string key, e.g. format 3 and object 17
			// give "3,17".
			return conversionFormatId + "," + dataObjectId;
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

		protected override void OnInsertComplete( int index, object value )
		{
			if( _hash != null )
			{
				ConvertedDataObject convertedDataObject = (ConvertedDataObject)value;
				// Indexer assignment rather than Add means a second item with the same ids
				// replaces the first in the index instead of throwing.
				_hash[GetHashKey(convertedDataObject.ConversionFormatId, convertedDataObject.DataObjectId)] = convertedDataObject;
			}
		}
		protected override void OnRemoveComplete( int index, object value )
		{
			if( _hash != null )
			{
				ConvertedDataObject convertedDataObject = (ConvertedDataObject)value;
				_hash.Remove(GetHashKey(convertedDataObject.ConversionFormatId, convertedDataObject.DataObjectId));
			}
		}
		protected override void OnSetComplete( int index, object oldValue, object newValue )
		{
			// A replacement drops the old item's key first and then indexes the new item, so a new
			// item with the same ids stays indexed.
			OnRemoveComplete( index, oldValue );
			OnInsertComplete( index, newValue );
		}
		protected override void OnClearComplete()
		{
			if( _hash != null )
			{
				_hash.Clear();
			}
		}
		#endregion

		#endregion
	}
}
