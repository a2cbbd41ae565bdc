/*
 * A collection of ShoppingOrderRow that accepts only exact ShoppingOrderRow instances, with a
 * linear search by row id. ShoppingOrder.OrderRows creates an empty one and hands it to
 * DataFactory to fill with an order's rows.
 */
using System;
using System.Collections;


namespace ImageStoreNET.Classes.Data
{
	public class ShoppingOrderRowList : CollectionBase
	{
        #region Properties

        public ShoppingOrderRow this[int i]
        {
            get { return (ShoppingOrderRow)this.List[i]; }
            set { this.List[i] = value; }
        }
        
        #endregion Properties

        #region Constructors

        public ShoppingOrderRowList()
        {
        }

        #endregion Constructors

        #region Methods

        public int Add(ShoppingOrderRow shoppingOrderRow)
        {
            return this.List.Add(shoppingOrderRow);
        }

        /// <summary>
        /// Returns the first row with this Id, or null when none matches.
        /// </summary>
        public ShoppingOrderRow GetShoppingOrderRowByShoppingOrderRowId(int orderRowId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Id == orderRowId)
                {
                    return this[i];
                }
            }

            return null;
        }

        #endregion Methods

        #region CollectionBase overrides

        /// <summary>
        /// Exact type comparison against ShoppingOrderRow.Type, so subclasses are rejected.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            // Check type here
            if (value.GetType() != ShoppingOrderRow.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrderRow.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Check type here
            if (value.GetType() != ShoppingOrderRow.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrderRow.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // Check type here
            if (newValue.GetType() != ShoppingOrderRow.Type)
            {
                throw new System.ArgumentException("newValue must be of type ShoppingOrderRow.", "newValue");
            }
        }

        /// <summary>
        /// Runs before the insert, set and remove hooks, so each operation checks the type twice.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != ShoppingOrderRow.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrderRow.");
            }
        }
        
        #endregion CollectionBase overrides
	}
}
