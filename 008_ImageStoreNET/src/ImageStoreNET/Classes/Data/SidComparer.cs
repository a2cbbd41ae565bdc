using System;
using System.Collections;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for SidComparer.
	/// </summary>
	internal class SidComparer : IComparer
	{
		private SidSortOptions sortBy;

		#region IComparer Members
		public int Compare( object x, object y )
		{
			// Nulls and non-User objects compare as equal (0), so a mixed list is never reordered
			// on their account.
			if ( ( x != null ) && ( x is User ) && ( y != null ) && ( y is User ) )
			{
				return Compare( ( User )x, ( User )y );
			}

			return 0;
		}

		private int Compare( User x, User y )
		{
			if ( sortBy == SidSortOptions.Name )
			{
				// Only Name is compared ignoring case; the other fields below use the
				// case-sensitive string.Compare.
				return string.Compare( x.Name, y.Name, true );
			}

			switch ( sortBy )
			{
				case SidSortOptions.Company:
					return string.Compare( x.Company, y.Company );
				case SidSortOptions.Email:
					return string.Compare( x.Email, y.Email );
				case SidSortOptions.FirstName:
					return string.Compare( x.FirstName, y.FirstName );
				case SidSortOptions.LastName:
					return string.Compare( x.LastName, y.LastName );
				// Unhandled sort options leave every pair equal.
				default:
					return 0;
			}
		}

		#endregion

		public SidComparer( SidSortOptions sortBy )
		{
			this.sortBy = sortBy;
		}
	}

	/// <summary>
	/// Represents a list of Rights
	/// Inherits from CollectionBase
	/// </summary>
	public class RightsList : CollectionBase
	{
		#region Accessors

		/// <summary>
		///  Get / set Rights at a particular position in the collection
		/// </summary>
		public Rights this[int i]
		{
			get
			{
				return ( Rights )List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		#endregion

		#region Constructor

		public RightsList()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds a Rights item to the collection.
		/// </summary>
		/// <param name="rights"></param>
		/// <returns></returns>
		public int Add( Rights rights )
		{
			return List.Add( rights );
		}

		/// <summary>
		///	Retrieves Rights items with a particular typeId (from a Rights.TypeId)
		/// </summary>
		/// <param name="typeId"></param>
		/// <returns></returns>
		public RightsList GetRightsByType( int typeId )
		{
			// The new list holds the same Rights objects, not copies; it is empty when nothing
			// matches.
			RightsList rightsList = new RightsList();

			for ( int i = 0; i < Count; i++ )
			{
				if ( this[i].TypeId == typeId )
				{
					rightsList.Add( this[i] );
				}
			}

			return rightsList;
		}
		/// <summary>
		/// Retrieves a RightsItem with a particular RightsId (from a Rights.RightsId) 
		/// </summary>
		/// <param name="rightsId"></param>
		/// <returns></returns>
		public Rights GetRightsByRightsId( int rightsId )
		{
			// Returns the first match in list order, or null when none matches or the list is
			// empty.
			for ( int i = 0; i < Count; i++ )
			{
				if ( this[i].RightsId == rightsId )
				{
					return this[i];
				}
			}

			return null;
		}
		/// <summary>
		/// Retrieves a RightsItem of a particualr type (from RightsType)
		/// </summary>
		/// <param name="rightsType"></param>
		/// <returns></returns>
		public Rights GetRightsByRightsType( RightsType rightsType )
		{
			// The enum value is matched against RightsId, not TypeId, so each RightsType member
			// must equal the id of one Rights item.
			return this.GetRightsByRightsId( ( int )rightsType );
		}

		#endregion

		#region Overrides

		protected override void OnInsert( int index, object value )
		{
			if ( value.GetType() != typeof( Rights ) )
				throw new ArgumentException(
					"value must be of type Rights.",
					"value" );
		}

		protected override void OnRemove( int index, object value )
		{
			if ( value.GetType() != typeof( Rights ) )
				throw new ArgumentException(
					"value must be of type Rights.",
					"value" );
		}

		protected override void OnSet( int index, object oldValue, object newValue )
		{
			if ( newValue.GetType() != typeof( Rights ) )
				throw new ArgumentException(
					"newValue must be of type Rights.",
					"newValue" );
		}

		protected override void OnValidate( object value )
		{
			// Only the exact type Rights passes; a subclass of Rights is rejected too.
			if ( value.GetType() != typeof( Rights ) )
				throw new ArgumentException( "value must be of type Rights." );
		}

		#endregion
	}

}
