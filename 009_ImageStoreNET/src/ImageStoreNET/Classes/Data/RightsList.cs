/*
 * A collection of Rights that accepts only exact Rights instances. It can be filtered by type id
 * into a new list, or searched by rights id, where the search by RightsType is the same search on
 * the cast value.
 */
using System;
using System.Collections;


namespace ImageStoreNET.Classes.Data
{
    public class RightsList : CollectionBase
    {
        #region Properties

        public Rights this[int i]
        {
            get { return (Rights)this.List[i]; }
            set { this.List[i] = value; }
        }

        #endregion Properties

        #region Constructors

        public RightsList()
        {
        }

        #endregion Constructors

        #region Methods
        
        public int Add(Rights rights)
        {
            return this.List.Add(rights);
        }

        /// <summary>
        /// Returns all rights for corresponding type (eg. rights for an image, an album or an archive).
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public RightsList GetRightsByType(int typeId)
        {
            // The result is a new list sharing the same Rights instances, empty when none match,
            // and in the same order as this list.
            RightsList rightsList = new RightsList();

            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].TypeId == typeId)
                {
                    rightsList.Add(this[i]);
                }
            }

            return rightsList;
        }

        public Rights GetRightsByRightsId(int rightsId)
        {
            // Returns the first match only; if ids repeat, later entries are never returned.
            for (int i = 0; i < this.Count; i++)
        	{
                if (this[i].RightsId == rightsId)
                {
                    return this[i];
                }
        	}

            return null;
        }

        public Rights GetRightsByRightsType(RightsType rightsType)
        {
            // Casts the enum to its integer value, which is what RightsId holds.
            return this.GetRightsByRightsId((int)rightsType);
        }
        
        #endregion Methods

        #region CollectionBase overrides

        /// <summary>
        /// Exact type comparison against Rights.Type, so subclasses are rejected.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            // Check type here
            if (value.GetType() != Rights.Type)
            {
                throw new System.ArgumentException("value must be of type Rights.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            // Check type here
            if (value.GetType() != Rights.Type)
            {
                throw new System.ArgumentException("value must be of type Rights.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            // Check type here
            if (newValue.GetType() != Rights.Type)
            {
                throw new System.ArgumentException("newValue must be of type Rights.", "newValue");
            }
        }

        /// <summary>
        /// CollectionBase runs this before the insert, set and remove hooks.
        /// </summary>
        protected override void OnValidate(object value)
        {
            if (value.GetType() != Rights.Type)
            {
                throw new System.ArgumentException("value must be of type Rights.");
            }
        }

        #endregion CollectionBase overrides
    }
}
