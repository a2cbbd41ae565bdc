/*
 * Stores EPiSid objects in a CollectionBase whose insert, remove, set and validate hooks throw
 * ArgumentException for any other value, null included. EPiDataStore queries fill lists of this
 * type.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Se.Beldavia.EPiServer.Data
{
	public class EPiSidList : CollectionBase 
	{     
		public EPiSid this[ int i ]
		{
			get { return (EPiSid)List[i]; }
			set { List[i] = value; }
		}
      
		public EPiSidList()
		{

		}
      
		public int Add( EPiSid ePiSid )
		{
			return List.Add( ePiSid );
		}
      
		public void Remove( EPiSid ePiSid )
		{
			List.Remove( ePiSid );
		}
      
		/// <summary>
		/// Looks up by reference and returns -1 when this exact object is not in the list.
		/// </summary>
		public int GetIndex( EPiSid ePiSid )
		{
			for ( int i = 0; i < Count; i++ )
				if ( this[i] == ePiSid )
					return( i );

			return( -1 );
		}

		public void Insert( int index, EPiSid ePiSid )
		{
			List.Insert( index, ePiSid );
		}

		protected override void OnInsert(int index, Object value) 
		{
			if (! ( value is EPiSid )) 
				throw new ArgumentException("value must be of type EPiSid.", "value");
		}
      
		protected override void OnRemove(int index, Object value) 
		{
			if (! ( value is EPiSid )) 
				throw new ArgumentException("value must be of type EPiSid.", "value");
		}

		protected override void OnSet(int index, Object oldValue, Object newValue) 
		{
			if (! ( newValue is EPiSid )) 
				throw new ArgumentException("newValue must be of type EPiSid.", "newValue");
		}
      
		protected override void OnValidate(Object value) 
		{
			if (! (value is EPiSid )) 
				throw new ArgumentException("value must be of type EPiSid.");
		}

	}
}
