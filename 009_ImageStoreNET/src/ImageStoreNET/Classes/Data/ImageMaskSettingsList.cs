/*
 * Keeps an ordered, type-checked list of ImageMaskSettings and picks the entry that applies to an
 * image scope. The CollectionBase hooks reject anything that is not an ImageMaskSettings, null
 * included, so the indexer's cast never meets a foreign type.
 */
using System;
using System.Collections;
using ImageStoreNET.Classes.Handlers;

namespace ImageStoreNET.Classes.Data
{
	public class ImageMaskSettingsList : CollectionBase
	{
		public ImageMaskSettings this[int i]
		{
			get {return (ImageMaskSettings)List[i];}
			set {List[i] = value;}
		}

		public ImageMaskSettingsList()
		{
		}

		public int Add(ImageMaskSettings imageMaskSetting)
		{
			return List.Add(imageMaskSetting);
		}

		public void Remove(ImageMaskSettings imageMaskSetting)
		{
			List.Remove(imageMaskSetting);
		}

		public int GetIndex(ImageMaskSettings imageMaskSetting)
		{
			for(int i=0; i < Count; i++)
			{
				// Compares references, so a separate object holding equal values is not found and
				// -1 is returned.
				if(this[i] == imageMaskSetting)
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
		/// Returns the first entry whose scope matches; failing that, it retries once with
		/// ImageScopes.Default. That call cannot recurse again because it skips the fallback. Null
		/// comes back when neither scope is present.
		/// </summary>
		public ImageMaskSettings GetSettingsForScope(ImageScopes scope)
		{
			foreach(ImageMaskSettings setting in this)
			{
				if(setting.ImageScope == scope)
				{
					return setting;
				}
			}

			if(scope != ImageScopes.Default)
			{
				return GetSettingsForScope(ImageScopes.Default);
			}

			return null;
		}

		protected override void OnInsert(int index, object value)
		{
			if(!(value is ImageMaskSettings))
			{
				throw new ArgumentException("value must be of type ImageMaskSettings.", "value");
			}
		}

		protected override void OnRemove(int index, object value)
		{
			if(!(value is ImageMaskSettings))
			{
				throw new ArgumentException("value must be of type ImageMaskSettings.", "value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is ImageMaskSettings))
			{
				throw new ArgumentException("newValue must be of type ImageMaskSettings.", "newValue");
			}
		}

		/// <summary>
		/// CollectionBase calls this on add, insert, set and remove, before the specific hooks
		/// above.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if(!(value is ImageMaskSettings))
			{
				throw new ArgumentException("value must be of type ImageMaskSettings.");
			}
		}
	}
}
