/*
 * Keeps an ordered, typed collection of ConversionFormat objects plus three filtered views of it:
 * web-safe types, user formats and system formats. Each view is a separate ConversionFormatList
 * holding the same object references. A view is built on first read and dropped by the insert,
 * remove and set hooks, so the next read rebuilds it. RemoveById and Update edit InnerList
 * directly, which bypasses those hooks. For that reason RemoveById also removes the entry from any
 * views already built. A comparer at the end orders formats by translated name.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Summary description for ConversionFormatList.
	/// </summary>
	public class ConversionFormatList : CollectionBase, ICloneable
	{
		#region "Constructor and properties"
		
		public ConversionFormatList()
		{
		}
		public ConversionFormat this[int i]
		{
			get{ return (ConversionFormat)this.List[i]; }
			set{ this.List[i] = value; }
		}
		/// <summary>
		/// Only Gif, Jpeg and Png count as web safe; formats typed WebSafe are not included.
		/// </summary>
		public ConversionFormatList WebSafeFormats
		{
			get
			{
				if(_webSafeFormats == null)
				{
					_webSafeFormats =  new ConversionFormatList();
					for(int i = 0; i < Count;i++ )
					{
						if(this[i].ConversionFormatType == ConversionFormatTypes.Gif || this[i].ConversionFormatType == ConversionFormatTypes.Jpeg || this[i].ConversionFormatType == ConversionFormatTypes.Png )
						{
							_webSafeFormats.Add(this[i]);
						}
					}
				}
				return _webSafeFormats;
			}
		}
		public ConversionFormatList UserFormats
		{
			get
			{
					if(_userFormats == null)
					{
						_userFormats = new ConversionFormatList();
						foreach( ConversionFormat convertformat in this )
						{
							if(convertformat.SystemFormat == false )
							{
								_userFormats.Add( convertformat );
							}
						}
					}
					return _userFormats;
				}
		}

		public ConversionFormatList SystemFormats
		{
			get
			{
				if(_systemFormats == null)
				{
					_systemFormats = new ConversionFormatList();
					foreach( ConversionFormat convertformat in this )
					{
						if(convertformat.SystemFormat == true )
						{
							_systemFormats.Add( convertformat );
						}
					}
				}
				return _systemFormats;
			}
		}
		
		#endregion

		#region "Public methods"

		public int Add( ConversionFormat conversionFormat )
		{
			return this.List.Add( conversionFormat );
		}

		public void InsertFirst( ConversionFormat conversionFormat )
		{
			this.List.Insert(0, conversionFormat);
		}
		
		/// <summary>
		/// Locks on the list instance and removes only the first format with the id. Removing
		/// through InnerList skips OnRemove, so the views are not reset and are instead pruned by
		/// id below.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveById( int id )
		{
			foreach( ConversionFormat cf in this )
			{
				if(cf.ConversionFormatId == id)
				{
					this.InnerList.Remove( cf );
					break;
				}
			}
			if(this._userFormats != null)
			{
				this._userFormats.RemoveById(id);
			}
			if(this._webSafeFormats != null)
			{
				this._webSafeFormats.RemoveById(id);
			}
			if(this._systemFormats != null)
			{
				this._systemFormats.RemoveById( id );
			}
		}
	
		
		/// <summary>
		/// Replaces the stored format with the same id by the given object, which is appended at
		/// the end rather than kept at the old position. If the same instance is found before any
		/// id match, the method returns without changes.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void Update( ConversionFormat conversionFormat )
		{
			foreach( ConversionFormat cf in this )
			{
				if(cf == conversionFormat)
				{
					return;
				}
				if(cf.ConversionFormatId == conversionFormat.ConversionFormatId )
				{
					// InnerList removal skips OnRemove, but the following Add goes through
					// OnInsert and resets all views.
					this.InnerList.Remove( cf );
					break;
				}							
			}
			this.Add( conversionFormat ) ;
		}
		
		public ConversionFormat GetConversionFormatByConversionFormatId( int conversionFormatId )
		{
			for( int i = 0; i < Count; i++)
			{
				if(this[i].ConversionFormatId == conversionFormatId )
				{
					return this[i];
				}
			}
			return null;
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			ConversionFormatList clone = new ConversionFormatList();
			foreach( ConversionFormat cf in this )
			{
				ConversionFormat cfClone = cf.Clone() as ConversionFormat;
				clone.Add( cfClone );
			}
			return clone;
		}

		#endregion

		/// <summary>
		/// Matches on format data including the system flag, not on id, and returns the first match
		/// or null.
		/// </summary>
		internal ConversionFormat GetMatchingConversionFormat(ConversionFormat matchFormat)
		{
			foreach(ConversionFormat cf in this )
			{
				if(cf.EqualsFormatData( matchFormat, false))
				{
					return cf;
				}
			}
			return null;
		}

		/// <summary>
		/// Membership is decided by id, not by reference, so a different object with the same id
		/// counts as contained.
		/// </summary>
		public bool Contains(ConversionFormat conversionFormat)
		{
			foreach(ConversionFormat cf in this)
			{
				if(cf.ConversionFormatId == conversionFormat.ConversionFormatId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sorting InnerList runs no hooks, so views already built keep their earlier order.
		/// </summary>
		public void SortByTranslatedName()
		{
			ConversionFormatTranslatedNameComparer comparer = new ConversionFormatTranslatedNameComparer();
			this.InnerList.Sort( comparer );
		}

		#region "CollectionBase Events"

		protected override void OnInsert( int index, object value )
		{
			// The exact type is required, so a subclass of ConversionFormat is rejected.
			if( ! ( value.GetType() == typeof( ConversionFormat ) ) )
				throw new ArgumentException( "value must be of type ConversionFormat.", "value" );
			_webSafeFormats = null;
			_systemFormats = null;
			_userFormats = null;
		}

		protected override void OnRemove( int index, object value ) 
		{
			if( ! ( value.GetType() == typeof( ConversionFormat ) ) )
				throw new ArgumentException( "value must be of type ConversionFormat.", "value" );
			_webSafeFormats = null;
			_systemFormats = null;
			_userFormats = null;
		}

		protected override void OnSet( int index, object oldValue, object newValue ) 
		{
			if( ! ( newValue.GetType() == typeof( ConversionFormat ) ) )
				throw new ArgumentException( "newValue must be of type ConversionFormat.", "newValue" );
			_webSafeFormats = null;
			_systemFormats = null;
			_userFormats = null;
		}
		protected override void OnValidate( object value ) 
		{
			if( value.GetType() != typeof( ConversionFormat ) )
				throw new ArgumentException( "value must be of type ConversionFormat." );
		}

		#endregion

		#region "Member variables"
		ConversionFormatList _webSafeFormats = null;
		ConversionFormatList _userFormats = null;
		ConversionFormatList _systemFormats = null;

		#endregion
	}

	public class ConversionFormatTranslatedNameComparer :IComparer
	{
		public ConversionFormatTranslatedNameComparer()
		{
		}
		#region IComparer Member

		/// <summary>
		/// Two formats are compared by translated name; any other pair falls back to comparing
		/// their ToString text.
		/// </summary>
		public int Compare(object a, object b)
		{
			if(a is ConversionFormat && b is ConversionFormat)
			{
				return Compare((ConversionFormat)a, (ConversionFormat)b);
			}
			return a.ToString().CompareTo(b.ToString());
		}

		public int Compare( ConversionFormat a, ConversionFormat b )
		{

			// TranslatedName falls back to Name, so it is null only when neither yields a value.
			// Such formats sort before named ones, and among themselves by id.
			if(a.TranslatedName != null && b.TranslatedName != null)
			{
				return a.TranslatedName.CompareTo(b.TranslatedName);
			}
			else if(a.TranslatedName == null && b.TranslatedName == null)
			{
				return a.ConversionFormatId.CompareTo( b.ConversionFormatId );
			}
			else if(a.TranslatedName == null)
			{
				return -1;
			}
			else return 1;
		}
		#endregion
	}
}
