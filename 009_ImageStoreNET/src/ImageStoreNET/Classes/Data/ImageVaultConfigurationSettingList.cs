using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class ImageVaultConfigurationSettingList : CollectionBase
	{
		public ImageVaultConfigurationSetting this[int i]
		{
			// The argument passed into the indexer
			// is used to identify the particular list
			// element being managed.
			get 
			{
				return ((ImageVaultConfigurationSetting)List[i]); 
			}
			set 
			{
				List[i] = value; 
			}
		}

		/// <summary>
		/// Distinct translated group names, sorted by SortedList's key order. Settings with a null
		/// Group or a null translation are skipped. An empty list gives an empty array.
		/// </summary>
		public string[] TranslatedGroups
		{
			get
			{
				SortedList lst = new SortedList();
				// SortedList.Add throws on a duplicate key, which is why Contains is checked
				// first.
				foreach (ImageVaultConfigurationSetting setting in this)
				{
					if (setting.Group != null)
					{
						string group = setting.TranslatedGroup;
						if (group != null && !lst.Contains(group))
						{
							lst.Add(group, group);
						}
					}
				}

				string[] groupArray = new string[lst.Count];
				int i = 0;
				foreach (object item in lst.Values)
				{
					groupArray[i++] = (string) item;
				}
				return groupArray;
			}
		}

		public ImageVaultConfigurationSettingList()
		{
		}

		public int Add(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			return List.Add(imageVaultConfigurationSetting);
		}

		public void Remove(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			List.Remove(imageVaultConfigurationSetting);
		}

		/// <summary>
		/// Compares references, so an equal but separate instance is not found.
		/// </summary>
		public int GetIndex(ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			for(int i=0; i<Count; i++)
			{
				if(this[i] == imageVaultConfigurationSetting)
				{
					return i;
				}
			}

			return -1;
		}

		public void Insert(int index, ImageVaultConfigurationSetting imageVaultConfigurationSetting)
		{
			List.Insert(index, imageVaultConfigurationSetting);
		}

		/// <summary>
		/// Returns the first setting with the ID, or null when none matches.
		/// </summary>
		public ImageVaultConfigurationSetting GetById(int id)
		{
			for(int i=0; i < Count; i++)
			{
				if(this[i].ID == id)
				{
					return this[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Always returns a new list, empty when nothing matches. It holds the same setting
		/// objects, so changing Value through it changes the original. The match is case-sensitive.
		/// </summary>
		public ImageVaultConfigurationSettingList GetByGroup(string groupName)
		{
			ImageVaultConfigurationSettingList newList = new ImageVaultConfigurationSettingList();

			for(int i=0; i < Count; i++)
			{
				if(this[i].Group != null && this[i].Group.Equals(groupName))
				{
					newList.Add(this[i]);
				}
			}

			return newList;
		}

		/// <summary>
		/// Matches the translated text exactly, so the result depends on the current translation.
		/// </summary>
		public ImageVaultConfigurationSettingList GetByTranslatedGroup(string translatedGroupName)
		{
			ImageVaultConfigurationSettingList newList = new ImageVaultConfigurationSettingList();

			for(int i=0; i < Count; i++)
			{
				if(this[i].TranslatedGroup.Equals(translatedGroupName))
				{
					newList.Add(this[i]);
				}
			}

			return newList;
		}

		/// <summary>
		/// Sorts InnerList directly, so the validation hooks do not run; the items were already
		/// validated on insert. ArrayList.Sort is not stable, so items that compare equal may
		/// change places.
		/// </summary>
		public void SortByName()
		{
			ImageVaultConfigurationSettingComparer comparer = new ImageVaultConfigurationSettingComparer(ImageVaultConfigurationSettingComparer.CompareFields.Name);
			InnerList.Sort(comparer);
		}

		public void SortByTranslatedName()
		{
			ImageVaultConfigurationSettingComparer comparer = new ImageVaultConfigurationSettingComparer(ImageVaultConfigurationSettingComparer.CompareFields.TranslatedName);
			InnerList.Sort(comparer);
		}

		// Implementation of the CollectionBase abstract class OnInsert method.
		// The OnInsert method executes before a new item is added to the collection.
		protected override void OnInsert(int index, object value)
		{
			if(!(value is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnRemove method.
		// The OnRemove method executes before an item is removed from the collection. 
		protected override void OnRemove(int index, object value)
		{
			if(!(value is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.", "value");
			}
		}

		// Implementation of the CollectionBase abstract class OnSet method.
		// The OnSet method executes before an existing item is changed.
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("newValue must be of type ImageVaultConfigurationSetting.", "newValue");
			}
		}

		// Executes when a caller interacts with the list.
		protected override void OnValidate(object value)
		{
			if(!(value is ImageVaultConfigurationSetting))
			{
				throw new ArgumentException("value must be of type ImageVaultConfigurationSetting.");
			}
		}
	}
}
