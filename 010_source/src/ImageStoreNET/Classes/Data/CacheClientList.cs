/*
 * Keeps an indexed list of CacheClient objects on top of CollectionBase. Every hook that sees an
 * incoming or removed item throws ArgumentException for anything that is not a CacheClient, null
 * included, so the cast in the indexer holds for every stored item.
 */
using System;
using System.Collections;
using ImageStoreNET.WS;

namespace ImageStoreNET.Classes.Data {
	public class CacheClientList : CollectionBase {
		public CacheClientList() {
		}

		public CacheClient this[int i] {
			get {
				return((CacheClient)List[i]);
			}
			set {
				List[i] = value;
			}
		}

		/// <summary>
		/// Returns the zero-based position the item was stored at, as IList.Add does.
		/// </summary>
		public int Add(CacheClient cacheClient) {
			return(List.Add(cacheClient));
		}

		protected override void OnInsert(int index, Object value) {
			if (! (value is CacheClient)) {
				throw new ArgumentException("value must be of type CacheClient.", "value");
			}
		}

		protected override void OnRemove(int index, Object value) {
			if (! (value is CacheClient)) {
				throw new ArgumentException("value must be of type CacheClient.", "value");
			}
		}

		protected override void OnSet(int index, Object oldValue, Object newValue) {
			if (! (newValue is CacheClient)) {
				throw new ArgumentException("newValue must be of type CacheClient.", "newValue");
			}
		}


		protected override void OnValidate(Object value) {
			if (!(value is CacheClient)) {
				throw new ArgumentException("value must be of type CacheClient.");
			}
		}
	}
}
