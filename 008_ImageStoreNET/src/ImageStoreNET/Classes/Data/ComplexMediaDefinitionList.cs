/*
 * Holds ComplexMediaDefinition objects in a CollectionBase, with typed access, linear lookups by
 * reference, ID or name, and an in-place sort by name. The CollectionBase hooks reject any other
 * type that enters through the IList interface, and the internal comparer supplies the ordering
 * for SortByName.
 */
using System;
using System.Collections;
namespace ImageStoreNET.Classes.Data
{
	public class ComplexMediaDefinitionList : CollectionBase
	{    
		public ComplexMediaDefinitionList()
		{
		}

		public ComplexMediaDefinition this[int i]
		{
			get
			{
				return (ComplexMediaDefinition) List[i];
			}
			set
			{
				List[i] = value;
			}
		}

		public int Add(ComplexMediaDefinition complexMediaDefinition)
		{
			return List.Add(complexMediaDefinition);
		}

		public void Remove(ComplexMediaDefinition complexMediaDefinition)
		{
			List.Remove(complexMediaDefinition);
		}

		/// <summary>
		/// Linear scan comparing each entry with ==; returns -1 when the object is not in the list.
		/// </summary>
		public int GetIndex(ComplexMediaDefinition complexMediaDefinition)
		{
			for(int i = 0; i < Count; i++)
			{
				if(this[i] == complexMediaDefinition)
					return i;
			}
			return -1;
		}

    public void Insert(int index, ComplexMediaDefinition complexMediaDefinition)
    {
      List.Insert(index, complexMediaDefinition);
    }

    /// <summary>
    /// Returns the first entry whose ID matches, or null when none does.
    /// </summary>
    public ComplexMediaDefinition GetByID(int id)
    {
      for(int i = 0; i < Count; i++)
      {
        if (this[i].ID == id)
          return this[i];
      }
      return null;
    }

		public ComplexMediaDefinition GetByNameIgnoreCase(string name)
		{
			// Both sides are lowered with the current culture; a null name throws here, and an
			// entry with a null Name throws inside the loop.
			name = name.ToLower();
			foreach (ComplexMediaDefinition cmd in this)
			{
				if (cmd.Name.ToLower().Equals(name))
					return cmd;
			}
			return null;
		}

    public void SortByName()
    {
      // Sorts the inner ArrayList directly, so the OnSet validation hook does not run during the
      // sort.
      InnerList.Sort(new ComplexMediaDefinitionComparer()); 
    }

    #region CollectionBase

    protected override void OnInsert(int index, object value)
    {
      if (!(value is ComplexMediaDefinition))
        throw new ArgumentException("value must be of type ComplexMediaDefinition.", "value");
    }

    protected override void OnRemove(int index, object value)
    {
      if (!(value is ComplexMediaDefinition))
				throw new ArgumentException("value must be of type ComplexMediaDefinition.", "value");
    }

    protected override void OnSet(int index, object oldValue, object newValue)
    {
      if (!(newValue is ComplexMediaDefinition))
        throw new ArgumentException("newValue must be of type ComplexMediaDefinition.", "newValue");
    }

    protected override void OnValidate(object value)
    {
      if (!(value is ComplexMediaDefinition))
        throw new ArgumentException("value must be of type ComplexMediaDefinition.");
    }
    #endregion
	}

  internal class ComplexMediaDefinitionComparer : IComparer
  {
    /// <summary>
    /// Any pair where either item is not a ComplexMediaDefinition counts as equal and returns 0.
    /// </summary>
    public int Compare(object x, object y)
    { 
      if (x is ComplexMediaDefinition && y is ComplexMediaDefinition)
      {
        return Compare((ComplexMediaDefinition)x, (ComplexMediaDefinition)y);
      }
      return 0;
    }

    public int Compare(ComplexMediaDefinition x, ComplexMediaDefinition y)
    {
      // Culture-sensitive string comparison; an entry with a null Name throws.
      return x.Name.CompareTo(y.Name);
    }
  }

}
