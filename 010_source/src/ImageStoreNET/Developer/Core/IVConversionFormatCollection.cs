/*
 * Holds conversion formats as a typed list built on CollectionBase. Entries built from a format
 * list are each tied to the same file id. Every write passes through the On* hooks, which reject
 * anything that is not an IVConversionFormat, so the casts in the indexers hold.
 */
using System;
using System.Collections;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.Core
{
	public class IVConversionFormatCollection : CollectionBase
	{
		public IVConversionFormat this[int i]
		{
			get { return (IVConversionFormat) List[i]; }
		}

		/// <summary>
		/// Matches names without regard to case by lowercasing both sides, and returns the first
		/// match in list order or null when none matches; a null name throws.
		/// </summary>
		public IVConversionFormat this[string name]
		{
			get 
			{ 
				foreach(IVConversionFormat iVConversionFormat in List) 
				{
					if(iVConversionFormat.Name.ToLower().Equals(name.ToLower()))
					{
						return iVConversionFormat;
					}
				}

				return null;
			}
		}

		internal IVConversionFormatCollection()
		{
		}

		internal IVConversionFormatCollection(ConversionFormatList conversionFormatList, int fileId)
		{
			foreach(ConversionFormat conversionFormat in conversionFormatList)
			{
				this.Add(new IVConversionFormat(conversionFormat,fileId));
			}
		}

		internal int Add(IVConversionFormat conversionFormat)
		{
			return List.Add(conversionFormat);
		}

		internal void Remove(IVConversionFormat conversionFormat)
		{
			this.List.Remove(conversionFormat);
		}

		/// <summary>
		/// Compares by reference, so a distinct object with the same content is not found and gives
		/// -1.
		/// </summary>
		internal int GetIndex(IVConversionFormat conversionFormat)
		{
			for(int i = 0; i < this.Count; i++)
			{
				if(this[i] == conversionFormat)
				{
					return i;
				}
			}

			return -1;
		}

		internal void Insert(int index, IVConversionFormat conversionFormat)
		{
			this.List.Insert(index, conversionFormat);
		}

		protected override void OnInsert(int index, object value)
		{
			if (!(value is IVConversionFormat))
			{
				throw new ArgumentException("value must be of type IVConversionFormat.", "value");
			}
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is IVConversionFormat))
			{
				throw new ArgumentException("value must be of type IVConversionFormat.", "value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is IVConversionFormat))
			{
				throw new ArgumentException("newValue must be of type IVConversionFormat.", "newValue");
			}
		}

		/// <summary>
		/// CollectionBase runs this before insert, remove and set, so null values are rejected as
		/// well, since null is not an IVConversionFormat.
		/// </summary>
		protected override void OnValidate(object value)
		{
			if (!(value is IVConversionFormat))
			{
				throw new ArgumentException("value must be of type IVConversionFormat.");
			}
		}



	}
}
