/*
 * Stores a bool for each pair of int keys as a dictionary of inner dictionaries, creating an inner
 * dictionary the first time Set sees a first key. Set and ContainsKey are synchronized on the
 * instance.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ImageStoreNET.Classes.Util {
    public class DoubleKeyDictionary {

        private readonly Dictionary<int, Dictionary<int, bool>> _dictionary;

        public DoubleKeyDictionary() {
            this._dictionary = new Dictionary<int, Dictionary<int, bool>>();
        }

        public bool Get(int key1, int key2) {
            // Throws KeyNotFoundException when either key is absent, so check the pair with
            // ContainsKey first.
            return this._dictionary[key1][key2];
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Set(int key1, int key2, bool value) {
            if (!this._dictionary.ContainsKey(key1)) {
                this._dictionary[key1] = new Dictionary<int, bool>();
            }                

            this._dictionary[key1][key2] = value;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ContainsKey(int key1, int key2) {
            return this._dictionary.ContainsKey(key1) && this._dictionary[key1].ContainsKey(key2);
        }

    }
}
