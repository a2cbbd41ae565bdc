using System;
using System.Collections;

namespace Installation.Configuration
{
	/// <summary>
	/// Typed wrapper over CollectionBase; the overridden hooks let only WebConfigApplicationSetting
	/// instances, never null, into the list.
	/// </summary>
	public class WebConfigApplicationSettingList : CollectionBase
	{
		public WebConfigApplicationSettingList() {
		}

		public WebConfigApplicationSetting this[int i]
		{
			// The cast cannot fail, because the validation hooks admit only this type.
			get { return (WebConfigApplicationSetting)List[i]; }
			set { List[i] = value; }
		}

		/// <summary>
		/// Returns the zero-based index at which the item was appended.
		/// </summary>
		public int Add(WebConfigApplicationSetting webConfigApplicationSetting) {
			return List.Add(webConfigApplicationSetting);
		}

		public void Remove(WebConfigApplicationSetting webConfigApplicationSetting) {
			List.Remove(webConfigApplicationSetting);
		} 

		public int GetIndex(WebConfigApplicationSetting webConfigApplicationSetting) {
			// Matches with the == operator, not Equals. Returns -1 when the item is absent or the
			// list is empty.
			for (int i = 0; i < Count; i++) { 
				if (this[i] == webConfigApplicationSetting) { 
					return i; 
				}
			} 
			return -1;
		}

		// Inserts an item to the collection at the specified position. 
		public void Insert(int index, WebConfigApplicationSetting webConfigApplicationSetting) {
			List.Insert(index, webConfigApplicationSetting);
		}

		// Allows items to be validated before they are added into the collection. 
		protected override void OnInsert(int index, Object value) {
			if (!(value is WebConfigApplicationSetting)) {
				throw new ArgumentException("value must be of type WebConfigApplicationSetting.", "value");
			}
		}

		// Allows actions to occur when an item is removed from a collection. 
		protected override void OnRemove(int index, Object value) {
			if (!(value is WebConfigApplicationSetting)) {
				throw new ArgumentException("value must be of type WebConfigApplicationSetting.", "value");
			}
		}

		// Allows items to be validated before they are set in the collection. 
		protected override void OnSet(int index, Object oldValue, Object newValue) {
			if(!(newValue is WebConfigApplicationSetting)) {
				throw new ArgumentException("newValue must be of type WebConfigApplicationSetting.", "newValue");
			}
		}

		// Validates the type of an item handled by the collection. 
		protected override void OnValidate(Object value) {
			// A null value fails the is check, so null items are rejected here.
			if(!(value is WebConfigApplicationSetting)) {
				throw new ArgumentException("value must be of type WebConfigApplicationSetting.");
			}
		}
	}
}
