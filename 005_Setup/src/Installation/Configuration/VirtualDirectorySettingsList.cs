/*
 * Typed list of VirtualDirectorySettings built on CollectionBase. The typed indexer and Add let
 * XmlSerializer read and write the list. The override hooks reject any item of another type, null
 * included, with ArgumentException before the list changes.
 */
using System;
using System.Collections;
 
namespace Installation.Configuration
{
	public class VirtualDirectorySettingsList : CollectionBase
	{
		public VirtualDirectorySettings this[int i]
		{
			get { return (VirtualDirectorySettings) List[i]; }
			set { List[i] = value; }
		}

		public int Add(VirtualDirectorySettings virtualDirectorySettings)
		{
			return( List.Add(virtualDirectorySettings) );
		}

		/// <summary>
		/// CollectionBase throws ArgumentException when the item is not in the list.
		/// </summary>
		public void Remove(VirtualDirectorySettings virtualDirectorySettings)
		{
			List.Remove(virtualDirectorySettings);
		}

		/// <summary>
		/// Compares with == rather than Equals. Returns the first matching position, or -1 when
		/// nothing matches or the list is empty.
		/// </summary>
		public int GetIndex(VirtualDirectorySettings virtualDirectorySettings)
		{
			for ( int i=0;i<Count;i++ )
			{
				if ( this[i] == virtualDirectorySettings )
				{
					return i;
				}
			}
			return -1;
		}


		public void Insert(int index, VirtualDirectorySettings virtualDirectorySettings)
		{
			List.Insert(index, virtualDirectorySettings);
		}

		protected override void OnInsert(int index, Object value)
		{
			if( !(value is VirtualDirectorySettings) )
				throw new ArgumentException("value must be of type VirtualDirectorySettings.", "value");
		}
 
		protected override void OnRemove(int index, Object value)
		{
			if ( !(value is VirtualDirectorySettings) )
				throw new ArgumentException("value must be of type VirtualDirectorySettings.", "value");
		}
 
		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if( !(newValue is VirtualDirectorySettings) )
				throw new ArgumentException("newValue must be of type VirtualDirectorySettings.", "newValue");
		}
 
		/// <summary>
		/// Runs on every insert, remove and set, so this check guards all changes even if one of
		/// the other hooks is changed.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if ( !(value is VirtualDirectorySettings) )
				throw new ArgumentException("value must be of type VirtualDirectorySettings.");
		}
	}
}
