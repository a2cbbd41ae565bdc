/*
 * Orders settings by the field chosen at construction. Each field comparer puts a null field
 * before a non-null one. A tie between two nulls is broken by ID, so rows without a name or group
 * still get a fixed order.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	public class ImageVaultConfigurationSettingComparer : IComparer
	{
		private CompareFields compareField;

		/// <summary>
		/// Name starts at 1, so the following members are 2, 3 and 4; Default and any other value
		/// fall back to comparing names.
		/// </summary>
		public enum CompareFields : int
		{
			Name = 1,
			TranslatedName,
			Group,
			TranslatedGroup,
			Default = 255
		}

		public ImageVaultConfigurationSettingComparer(CompareFields compareField)
		{
			this.compareField = compareField;
		}

		// IComparer. 
		public int Compare(object x, object y)
		{     
			if (x is ImageVaultConfigurationSetting && y is ImageVaultConfigurationSetting)
			{
				ImageVaultConfigurationSetting a = (ImageVaultConfigurationSetting) x;
				ImageVaultConfigurationSetting b = (ImageVaultConfigurationSetting) y;
				switch (compareField)
				{
					case CompareFields.Name:
						return CompareName(a, b);
					case CompareFields.TranslatedName:
						return CompareTranslatedName(a, b);
					case CompareFields.Group:
						return CompareGroup(a, b);
					case CompareFields.TranslatedGroup:
						return CompareTranslatedGroup(a, b);
					default :
						return CompareName(a, b);
				}
			}
			// Mixed or foreign objects are compared by their ToString text; a null argument throws
			// here.
			return x.ToString().CompareTo(y.ToString());
		} 

		public int CompareTranslatedName(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			// Each Translated property runs a translation lookup on every read, so one comparison
			// may look the value up several times.
			if (a.TranslatedName != null && b.TranslatedName != null)
			{
				return a.TranslatedName.CompareTo(b.TranslatedName);
			}
			else if (a.TranslatedName == null && b.TranslatedName == null)
			{
				return a.ID.CompareTo(b.ID);
			}
			else if (a.TranslatedName == null)
			{
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Example: names 'Alpha' and null give 1, so the null-named setting sorts first; two null
		/// names with IDs 3 and 7 give -1.
		/// </summary>
		public int CompareName(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if (a.Name != null && b.Name != null)
			{
				return a.Name.CompareTo(b.Name);
			}
			else if (a.Name == null && b.Name == null)
			{
				return a.ID.CompareTo(b.ID);
			}
			else if (a.Name == null)
			{
				return -1;
			}
			return 1;
		}
		public int CompareGroup(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if (a.Group != null && b.Group != null)
			{
				return a.Group.CompareTo(b.Group);
			}
			else if (a.Group == null && b.Group == null)
			{
				return a.ID.CompareTo(b.ID);
			}
			else if (a.Group == null)
			{
				return -1;
			}
			return 1;
		}
		public int CompareTranslatedGroup(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if (a.TranslatedGroup != null && b.TranslatedGroup != null)
			{
				return a.TranslatedGroup.CompareTo(b.TranslatedGroup);
			}
			else if (a.TranslatedGroup == null && b.TranslatedGroup == null)
			{
				return a.ID.CompareTo(b.ID);
			}
			else if (a.TranslatedGroup == null)
			{
				return -1;
			}
			return 1;
		}
	}
}
