using System;
using System.Collections;

namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for ShoppingOrderList.
    /// </summary>
	public class ShoppingOrderList : CollectionBase
	{

        /// <summary>
        /// Gets or sets the ShoppingOrder at the specified index.
        /// </summary>
		public ShoppingOrder this[int i]
		{
			get{ return (ShoppingOrder) List[i];}
			set{ List[i] = value;}
		}

        /// <summary>
        /// Adds the specified shopping order.
        /// </summary>
        /// <param name="shoppingOrder">The shopping order.</param>
		public int Add(ShoppingOrder shoppingOrder)
        {
            return List.Add(shoppingOrder);
        }

        /// <summary>
        /// Gets the shopping order.
        /// </summary>
        /// <param name="id">The id.</param>
        public ShoppingOrder GetShoppingOrderByShoppingOrderId(int id)
        {
            for (int i = 0; i < Count; i++)
            {
                // Returns the first order with a matching Id, or null when none matches.
                if (this[i].Id == id)
                    return this[i];
            }
            return null;
        }

		protected override void OnInsert(int index, object value)
		{
			// GetType() requires an exact type match, so subclasses are rejected. A null value
			// makes GetType() throw NullReferenceException instead of ArgumentException.
			if (value.GetType() != ShoppingOrder.Type)
				throw new ArgumentException("value must be of type ShoppingOrder.", "value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (value.GetType() != ShoppingOrder.Type) 
				throw new ArgumentException( "value must be of type ShoppingOrder.", "value"); 
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (newValue.GetType() != ShoppingOrder.Type) 
				throw new ArgumentException( "newValue must be of type ShoppingOrder.", "newValue"); 
		}

		protected override void OnValidate(object value)
		{
			if (value.GetType() != ShoppingOrder.Type) 
				throw new ArgumentException("value must be of type ShoppingOrder.");
		}
	}
}
