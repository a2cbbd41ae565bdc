using System;
using System.Collections;
namespace ImageStoreNET.Classes.Data
{

	#region ImageVaultConfigurationSettingList
	
	/// <summary>
	/// Provides a strongly typed collection of <see cref="ImageVaultConfigurationSetting"/> objects.
	/// </summary>
	[Serializable]
	public class ImageVaultConfigurationSettingList : CollectionBase
	{
		
		#region Properties.
		

		/// <summary>
		/// Gets or sets the <see cref="ImageVaultConfigurationSetting"/> at the specified index in this collection.
		/// </summary>
		public ImageVaultConfigurationSetting this[int i]
		{
			get
			{
				return (ImageVaultConfigurationSetting) List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		/// <summary>
		/// Returns a collection of all used translated groupnames.
		/// </summary>
		public string[] TranslatedGroups
		{
			get
			{
				// The SortedList keeps each translated group once and returns them in key order,
				// so the result comes out sorted and without duplicates.
				SortedList groups = new SortedList();

				foreach(ImageVaultConfigurationSetting ivcs in this)
				{
					// Settings without a Group are skipped even if they have a TranslatedGroup.
					if(ivcs.Group != null)
					{
						string trans = ivcs.TranslatedGroup;
						// SortedList.Add throws on a duplicate key and does not accept a null key,
						// so both cases are filtered out first.
						if(trans != null && !groups.Contains(trans))
						{
							groups.Add(trans, trans);
						}
					}
				}

				// An empty collection, or one with no grouped settings, gives an empty array
				// rather than null.
				string[] ret = new string[groups.Count];
				int ct = 0;
				foreach(object o in groups.Values)
				{
					ret[ct++] = (string)o;
				}
				return ret;
			}
		}
		#endregion
		#region Public methods
		
		/// <summary>
		///  Provides the ability to add a <code>ImageVaultConfigurationSetting</code> 
		///  to a strongly typed collection of
		///  <see cref="ImageVaultConfigurationSetting"/> objects.
		/// </summary>
		/// <param name="imageVaultConfigurationSetting">A <see cref="ImageVaultConfigurationSetting"/> object to add to the collection.</param>
		/// <returns>An <code>Integer</code> representing the index position where the <code>ImageVaultConfigurationSetting</code> object was inserted.</returns>
		public int Add(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			return List.Add(imageVaultConfigurationSetting);
		}

		/// <summary>
		/// Removes a specific <code>ImageVaultConfigurationSetting</code> object from this collection.
		/// </summary>
		/// <param name="ImageVaultConfigurationSetting"><see cref="ImageVaultConfigurationSetting"/> object to remove.</param>
		public void Remove(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			List.Remove(imageVaultConfigurationSetting);
		}

		/// <summary>
		/// Returns the index number as an <code>Integer</code> of this collection where the passed <code>ImageVaultConfigurationSetting</code> is stored.
		/// </summary>
		/// <param name="ImageVaultConfigurationSetting">A <see cref="ImageVaultConfigurationSetting"/> that is stored in this collection.</param>
		/// <returns>An <code>Integer</code> representing the index number of the passed object.</returns>
		public int GetIndex(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			// Returns the first index that matches, or -1 when there is no match.
			for(int i=0; i < Count; i++)
				if (this[i] == imageVaultConfigurationSetting)
					return i;
			return -1;
		}

		/// <summary>
		///  Provides the ability to insert a <code>ImageVaultConfigurationSetting</code> 
		///  at the specified index in this strongly typed collection of
		///  <see cref="ImageVaultConfigurationSetting"/> objects.
		/// </summary>
		/// <param name="index">The index position where the object is inserted.</param>
		/// <param name="imageVaultConfigurationSetting">A <see cref="ImageVaultConfigurationSetting"/> object to insert into the collection.</param>
		public void Insert(int index, ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			List.Insert(index, imageVaultConfigurationSetting);
		}

		/// <summary>
		/// Returns the <code>ImageVaultConfigurationSetting</code> with ID specified.
		/// <returns>A <code>ImageVaultConfigurationSetting</code>.</returns>
		public ImageVaultConfigurationSetting GetById(int id)
		{
			// If several settings share an ID, the first in list order wins. Null is returned when
			// none matches.
			for(int i=0; i < Count; i++)
			{
				if (this[i].ID==id)
				{
					return this[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a <code>ImageVaultConfigurationSettingList</code> with all <code>ImageVaultConfigurationSetting</code>s within the specified group.
		/// <returns>A <code>ImageVaultConfigurationSettingList</code>.</returns>
		public ImageVaultConfigurationSettingList GetByGroup(string groupName)
		{
			// The new list holds the same setting objects, so changes made through it show up in
			// this list too.
			ImageVaultConfigurationSettingList ivcsl = new ImageVaultConfigurationSettingList();
			for(int i=0; i < Count; i++)
			{
				// The static string.Equals accepts nulls, so a null groupName selects the settings
				// whose Group is null.
				if (string.Equals(this[i].Group, groupName))
				{
					ivcsl.Add(this[i]);
				}
			}
			return ivcsl;
		}

		/// <summary>
		/// Returns a <code>ImageVaultConfigurationSettingList</code> with all <code>ImageVaultConfigurationSetting</code>s within the specified translated group.
		/// <returns>A <code>ImageVaultConfigurationSettingList</code>.</returns>
		public ImageVaultConfigurationSettingList GetByTranslatedGroup(string translatedGroupName)
		{
			ImageVaultConfigurationSettingList ivcsl = new ImageVaultConfigurationSettingList();
			for(int i=0; i < Count; i++)
			{
				// A null translatedGroupName throws here. A setting whose TranslatedGroup is null
				// never matches.
				if (translatedGroupName.Equals(this[i].TranslatedGroup))
				{
					ivcsl.Add(this[i]);
				}
			}
			return ivcsl;
		}
		/// <summary>
		/// Sort ImageVaultConfigurationSettings by Name
		/// </summary>
		public void SortByName()
		{
			ImageVaultConfigurationSettingComparer imageVaultConfigurationSettingComparer = new ImageVaultConfigurationSettingComparer(ImageVaultConfigurationSettingComparer.CompareFields.Name);
			// Sorting InnerList directly does not call OnSet or OnValidate. The comparer breaks
			// ties between equal names by ID.
			this.InnerList.Sort(imageVaultConfigurationSettingComparer);
		}
		/// <summary>
		/// Sort ImageVaultConfigurationSettings by Translated Name
		/// </summary>
		public void SortByTranslatedName()
		{
			ImageVaultConfigurationSettingComparer imageVaultConfigurationSettingComparer = new ImageVaultConfigurationSettingComparer(ImageVaultConfigurationSettingComparer.CompareFields.TranslatedName);
			this.InnerList.Sort(imageVaultConfigurationSettingComparer);
		}
		#endregion
		#region Events
		
		/// <summary>
		/// Performs additional custom processes before inserting a new element into the CollectionBase instance.
		/// </summary>
		protected override void OnInsert(int index,object value) 
		{
			// The is test is false for null, so null entries are rejected as well as other types.
			if ( !(value is ImageVaultConfigurationSetting) )
			{
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.", "value");
			}
		}
				
		/// <summary>
		/// Performs additional custom processes when removing an element from the CollectionBase instance.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			if ( !(value is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.", "value");
			}
		}
		

		/// <summary>
		/// Performs additional custom processes when setting a value in the CollectionBase instance.
		/// </summary>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("newValue must be of type ImageVaultConfigurationSetting.", "newValue");
			}
		}
		
		/// <summary>
		/// Performs additional custom processes when validating a value.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (!(value is ImageVaultConfigurationSetting))
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.");
		}
		#endregion
	}
	#endregion
}
