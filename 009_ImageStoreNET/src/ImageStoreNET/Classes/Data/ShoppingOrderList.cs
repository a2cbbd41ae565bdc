/*
 * A collection of ShoppingOrder that accepts only exact ShoppingOrder instances, with a linear
 * search by order id. The type check compares against ShoppingOrder.Type in each CollectionBase
 * hook.
 */
using System;
using System.Collections;


namespace ImageStoreNET.Classes.Data
{
    public class ShoppingOrderList : CollectionBase
    {
        #region Properties

        public ShoppingOrder this[int i]
        {
            get { return (ShoppingOrder)this.List[i]; }
            set { this.List[i] = value; }
        }

        #endregion Properties

        #region Constructors

        public ShoppingOrderList()
        {
        }
        
        #endregion Constructors

        #region Methods
        
        /// <summary>
        /// Goes through List so the validation hooks run before the order is stored.
        /// </summary>
        public int Add(ShoppingOrder shoppingOrder)
        {
            return this.List.Add(shoppingOrder);
        }

        /// <summary>
        /// Returns the first order with this Id, or null when none matches.
        /// </summary>
        public ShoppingOrder GetShoppingOrderByShoppingOrderId(int id)
        {
            for (int i = 0; i < this.Count; i++)
        	{
                if (this[i].Id == id)
                {
                    return this[i];
                }
        	}

            return null;
        }

        #endregion Methods

        #region CollectionBase overrides

        /// <summary>
        /// Exact type comparison, so a subclass of ShoppingOrder is rejected here.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            // Check type here
            if (value.GetType() != ShoppingOrder.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrder.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Check type here
            if (value.GetType() != ShoppingOrder.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrder.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // Check type here
            if (newValue.GetType() != ShoppingOrder.Type)
            {
                throw new System.ArgumentException("newValue must be of type ShoppingOrder.", "newValue");
            }
        }

        /// <summary>
        /// Called by CollectionBase before the insert, set and remove hooks.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != ShoppingOrder.Type)
            {
                throw new System.ArgumentException("value must be of type ShoppingOrder.");
            }
        }

        #endregion CollectionBase overrides
	}
}
