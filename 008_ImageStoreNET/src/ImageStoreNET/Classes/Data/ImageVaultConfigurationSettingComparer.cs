/*
 * Sorts configuration settings by one text field: name, translated name, group or translated
 * group. The field is chosen once in the constructor and kept in a read-only field. Compare checks
 * that both arguments are settings and passes them to the matching helper; for any other pair it
 * compares the two objects' ToString results. Each helper orders by its string field and puts a
 * null field before a non-null one. When both fields are null, it orders by ID.
 */
using System;
using System.Collections;
namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Comparer for ImageVaultConfigurationSettings. 
	/// 
	/// The constructor takes as parameter a <code>CompareFields</code> enum which defines the mathod
	/// to compare with.
	/// </summary>
	public class ImageVaultConfigurationSettingComparer : IComparer 
	{
		/// <summary>
		/// Name starts at 1, so TranslatedName is 2, Group 3 and TranslatedGroup 4. Default, and
		/// any number that is not a named member, falls to the default branch of Compare and orders
		/// by name.
		/// </summary>
		public enum CompareFields
		{
			Name = 1,
			TranslatedName,
			Group,
			TranslatedGroup,
			Default = 255
		}

		readonly CompareFields _compareField;

		public ImageVaultConfigurationSettingComparer(CompareFields compareField)
		{
			this._compareField = compareField;
		}

		/// <summary>
		/// Compares two objects using the method defined by the constructor.
		/// </summary>
		/// <param name="a">First object to be compared.</param>
		/// <param name="b">Second object to be compared.</param>
		/// <returns>An int value.</returns>
		public int Compare(object a, object b) 
		{
			// A null argument fails the type test, so it takes the string branch.
			if(a is ImageVaultConfigurationSetting && b is ImageVaultConfigurationSetting)
			{
				ImageVaultConfigurationSetting c = (ImageVaultConfigurationSetting)a;
				ImageVaultConfigurationSetting d = (ImageVaultConfigurationSetting)b;

				switch(_compareField)
				{
					case CompareFields.Name:
						return CompareName(c,d);
					case CompareFields.TranslatedName:
						return CompareTranslatedName(c,d);
					case CompareFields.Group:
						return CompareGroup(c,d);
					case CompareFields.TranslatedGroup:
						return CompareTranslatedGroup(c,d);
					default:
						return CompareName(c,d);
				}
			}
			else
			{
				// just compare them as strings
				return a.ToString().CompareTo(b.ToString());
			}
		}

		public int CompareTranslatedName(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			// Example: "B" against null returns 1, so the null entry sorts first. Two nulls with
			// IDs 3 and 7 return -1. String.CompareTo is culture-sensitive.
			if(a.TranslatedName!=null && b.TranslatedName!=null)
				return a.TranslatedName.CompareTo(b.TranslatedName);
			else if(a.TranslatedName==null && b.TranslatedName==null)
				return a.ID.CompareTo(b.ID);
			else if(a.TranslatedName==null)
				return -1;
			else
				return 1;
		}

		/// <summary>
		/// Follows the same rules as CompareTranslatedName: null comes first and ID breaks a tie
		/// between two nulls. Here they apply to Name, the field used by the Name and Default
		/// modes.
		/// </summary>
		public int CompareName(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if(a.Name!=null && b.Name!=null)
				return a.Name.CompareTo(b.Name);
			else if(a.Name==null && b.Name==null)
				return a.ID.CompareTo(b.ID);
			else if(a.Name==null)
				return -1;
			else
				return 1;
		}

		/// <summary>
		/// Follows the same null-first and ID tie-break rules, applied to Group.
		/// </summary>
		public int CompareGroup(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if(a.Group!=null && b.Group!=null)
				return a.Group.CompareTo(b.Group);
			else if(a.Group==null && b.Group==null)
				return a.ID.CompareTo(b.ID);
			else if(a.Group==null)
				return -1;
			else
				return 1;
		}
		/// <summary>
		/// Follows the same null-first and ID tie-break rules, applied to TranslatedGroup.
		/// </summary>
		public int CompareTranslatedGroup(ImageVaultConfigurationSetting a, ImageVaultConfigurationSetting b)
		{
			if(a.TranslatedGroup!=null && b.TranslatedGroup!=null)
				return a.TranslatedGroup.CompareTo(b.TranslatedGroup);
			else if(a.TranslatedGroup==null && b.TranslatedGroup==null)
				return a.ID.CompareTo(b.ID);
			else if(a.TranslatedGroup==null)
				return -1;
			else
				return 1;
		}
	}
}
