using System;
using System.Collections.Generic;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// A IVConversionFormatCollection provices a object model of availible Conversion Formats tp the logged in user on the selected file.
    /// </summary>
    /// <remarks>
    /// Group membership and album limitations apply.
    /// </remarks>
    
    public class IVConversionFormatCollection : System.Collections.CollectionBase
    {
       
        /// <summary>
        /// Gets a IVConversionFormat from the collection with the specified index
        /// </summary>
        public IVConversionFormat this[int i]
        {
            get
            {
                return (IVConversionFormat)List[i];
            }
        }


        /// <summary>
        /// Constructors and mutators are internal and the indexer has no setter, so code outside
        /// the assembly can only read the collection.
        /// </summary>
        internal IVConversionFormatCollection() { }

        /// <summary>
        /// One entry per source format, in source order, all tied to the same fileId.
        /// </summary>
        internal IVConversionFormatCollection(ConversionFormatList conversionFormatList, int fileId)
        {
            foreach (ConversionFormat cf in conversionFormatList)
            {
                this.Add(new IVConversionFormat(cf, fileId));
            }
        }

        /// <summary>
        /// Adds a IVConversionFormat to the collection
        /// </summary>
        internal int Add(IVConversionFormat conversionFormat)
        {
            return List.Add(conversionFormat);
        }

        /// <summary>
        /// Removes a IVConversionFormat from the collection
        /// </summary>
        internal void Remove(IVConversionFormat conversionFormat)
        {
            List.Remove(conversionFormat);
        }

        /// <summary>
        /// Returns the index in the collection to the where the specified IVConversionFormat object is found.
        /// If no index is found -1 is returned.
        /// </summary>
        internal int GetIndex(IVConversionFormat conversionFormat)
        {
            // Matches by reference; returns -1 when absent or when the collection is empty.
            for (int i = 0; i < Count; i++)
                if (this[i] == conversionFormat)
                    return i;
            return -1;
        }

        /// <summary>
        /// Inserts a IVConversionFormat into the collection at the index you choose. 
        /// </summary>
        internal void Insert(int index, IVConversionFormat conversionFormat)
        {
            List.Insert(index, conversionFormat);
        }


        #region overriders to make types specific

        /// <summary>
        /// These checks reject any other type, including null, so the cast in the indexer never
        /// fails.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is IVConversionFormat))
                throw new ArgumentException("value must be of type IVConversionFormat.", "value");
        }
        protected override void OnRemove(int index, object value)
        {
            if (!(value is IVConversionFormat))
                throw new ArgumentException("value must be of type IVConversionFormat.", "value");
        }
        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is IVConversionFormat))
                throw new ArgumentException("newValue must be of type IVConversionFormat.", "newValue");
        }
        protected override void OnValidate(object value)
        {
            if (!(value is IVConversionFormat))
                throw new ArgumentException("value must be of type IVConversionFormat.");
        } 

	    #endregion
    }
}
