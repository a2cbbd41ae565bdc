/*
 * Typed collection of CacheClient objects built on CollectionBase. The indexer casts items read
 * from the inner List, and the validation hooks reject any value that is not a CacheClient, null
 * included, with ArgumentException.
 */
namespace ImageStoreNET.Classes.Data
{
    using System;
	using System.Collections;
	using System.Web;
	using System.Data.SqlClient;

    using ImageStoreNET.WS;

	public class CacheClientList : System.Collections.CollectionBase
	{
		public CacheClient this[int i]
		{
			get
			{
				return (CacheClient) List[i];
			}
			set
			{
				List[ i ] = value;
			}
		}

		public int Add( CacheClient cacheClient )
		{
			return List.Add( cacheClient );
		}

		protected override void OnInsert( int index, object value )
		{
			// make sure it is correct type added.
			if ( !( value is CacheClient ) )
			{
				throw new ArgumentException( "value must be of type CacheClient.", "value" );
			}
		}
	
		protected override void OnRemove( int index, object value )
		{
			// make sure it is correct type removed
			if ( ! ( value is CacheClient ) )
			{
				throw new ArgumentException( "value must be of type CacheClient.", "value" );
			}
		}

		protected override void OnSet( int index, object oldValue, object newValue )
		{
			// make sure newValue is correct type added.
			if ( !( newValue is CacheClient ) )
			{
				throw new ArgumentException( "newValue must be of type CacheClient.",
					"newValue" );
			}
		}

		/// <summary>
		/// CollectionBase calls OnValidate for inserts, sets and removals, so this check already
		/// covers those paths as well.
		/// </summary>
		protected override void OnValidate( object value )
		{
			if ( ! ( value is CacheClient ) )
			{
				throw new ArgumentException( "value must be of type CacheClient." );
			}
		}
	}	
}
