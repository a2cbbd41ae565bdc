/*
 * A list that accepts only ShoppingOrderRow items, with a lookup by row id. Its overrides compare
 * the exact runtime type, so instances of derived classes are rejected with ArgumentException. A
 * null value fails on its GetType call with NullReferenceException rather than ArgumentException.
 */
using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ShoppingOrderRowList.
	/// </summary>
	public class ShoppingOrderRowList : CollectionBase
	{
        public ShoppingOrderRow this[int i]
		{
			get => (ShoppingOrderRow) List[i];

            set => List[i] = value;
        }

        public int Add(ShoppingOrderRow shoppingOrderRow)
		{
			return List.Add(shoppingOrderRow);
		}

        /// <summary>
        /// Scans in order and returns the first row with a matching Id, or null when none matches.
        /// </summary>
        public ShoppingOrderRow GetShoppingOrderRowByShoppingOrderRowId(int orderRowId)
        {
            for (int i = 0; i < Count; i++)
            {
                if(this[i].Id == orderRowId)
                {
                    return this[i];
                }
            }
            return null;
        }
        #region Overrides
        protected override void OnInsert(int index, Object value)
        {
            // An exact type match is required. This differs from an `is` check, which would also
            // accept subclasses.
            if (!value.GetType().Equals(typeof(ShoppingOrderRow)))
            {
                throw new ArgumentException("value must be of type ShoppingOrderRow.", "value");
            }
        }

        protected override void OnRemove(int index, Object value)
        {
            if (!value.GetType().Equals(typeof(ShoppingOrderRow)))
            {
                throw new ArgumentException("value must be of type ShoppingOrderRow.", "value");
            }
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            if (!newValue.GetType().Equals(typeof(ShoppingOrderRow)))
            {
                throw new ArgumentException("newValue must be of type ShoppingOrderRow.", "newValue");
            }
        }

        protected override void OnValidate(Object value)
        {
            if (!value.GetType().Equals(typeof(ShoppingOrderRow)))
            {
                throw new ArgumentException("value must be of type ShoppingOrderRow.");
            }
        }
        #endregion

    }
}
