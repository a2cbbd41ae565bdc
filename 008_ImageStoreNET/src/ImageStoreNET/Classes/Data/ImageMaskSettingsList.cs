/*
 * A list that accepts only ImageMaskSettings items, plus a lookup that finds the mask settings for
 * an image scope. The typed indexer, Add, Remove and Insert pass through to the CollectionBase
 * inner list, which calls the OnValidate, OnInsert, OnRemove and OnSet overrides before each
 * change. Those overrides reject any other type with ArgumentException. GetSettingsForScope
 * searches the same stored items and falls back to the entry for the Default scope.
 */
using System;
using System.Collections;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ImageMaskSettingsList.
	/// </summary>
	public class ImageMaskSettingsList : CollectionBase
	{
        public ImageMaskSettings this[int i]
        {
            get => (ImageMaskSettings) List[i];

            set => List[i] = value;
        }

        public int Add(ImageMaskSettings imageMaskSetting)
		{
			return List.Add(imageMaskSetting);
		}

        public void Remove(ImageMaskSettings imageMaskSetting)
		{
			List.Remove(imageMaskSetting);
		}

        /// <summary>
        /// Scans from index 0 and returns the first position whose item is == to the argument, or
        /// -1 when none match, including on an empty list.
        /// </summary>
        public int GetIndex(ImageMaskSettings imageMaskSetting)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i] == imageMaskSetting)
				{
					return i;
				}
			}
			return -1;
		}

        public void Insert(int index, ImageMaskSettings imageMaskSetting)
		{
			List.Insert(index, imageMaskSetting);
		}

        /// <summary>
        /// Returns the first entry in list order whose ImageScope equals the requested scope, so a
        /// later entry with the same scope is never returned. Example: with entries for Default and
        /// BigThumbnail, asking for Download finds no match and recurses once with Default,
        /// returning the Default entry.
        /// </summary>
        public ImageMaskSettings GetSettingsForScope(ImageScopes scope)
        {
            foreach (ImageMaskSettings settings in this)
            {
                if (settings.ImageScope == scope)
                {
                    return settings;
                }
            }

            //Could not find setttings for the scope, try to get the settings for the default scope
            if(scope != ImageScopes.Default)
            {
                return GetSettingsForScope(ImageScopes.Default);
            }

            return null;
        }

        #region Overrides
        protected override void OnInsert(int index, Object value)
        {
            if (!(value is ImageMaskSettings))
            {
                throw new ArgumentException("value must be of type ImageMaskSettings.", "value");
            }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!(value is ImageMaskSettings))
            {
                throw new ArgumentException("value must be of type ImageMaskSettings.", "value");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!(newValue is ImageMaskSettings))
            {
                throw new ArgumentException("newValue must be of type ImageMaskSettings.", "newValue");
            }
        }

        /// <summary>
        /// A null value also fails here, because `null is ImageMaskSettings` is false, so the list
        /// can never hold null entries.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (!(value is ImageMaskSettings))
            {
                throw new ArgumentException("value must be of type ImageMaskSettings.");
            }
        }
        #endregion
    }
}
