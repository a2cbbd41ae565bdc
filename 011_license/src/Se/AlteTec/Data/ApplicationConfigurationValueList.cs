using System;
namespace Se.AlteTec.Data
{
	/// <summary>
	/// This class represents a collection of objects which represent Name/Value
	/// pairs in ApplicationConfiguration.config files.  It has an indexer for it's
	/// members which assists it's use as a lookup table by key/name.  It has a
	/// variety of default-return behaviors which make it a suitable configuration
	/// data holder for an entire Application rather than having to break out
	/// multiple collections for the overall pieces.  The thrust with this is to
	/// follow the pattern of the rest of the .Net framework which assumes that
	/// everything is a string until it's otherwise specified by you in code, but
	/// to make doing that easier... one type to hold it all, not a type for Uri.
	/// not a type for boolean values, not a type for DateTimes, etc.
	/// </summary>
	public class ApplicationConfigurationValueList : System.Collections.CollectionBase 
	{

		/// <summary>
		/// An index-based accessor which provides get and set of the
		/// inner object which holds each Key/Value Pair from an
		/// ApplicationConfiguration.config file.
		/// </summary>
		public ApplicationConfigurationValue this[int i]
		{      
			get { return (ApplicationConfigurationValue) List[i]; }
			set { List[i] = value; }
		}

		/// <summary>
		/// A very handy name-based accessor which provides get and
		/// set of the configuration values.  That means you can
		/// do this type of code:
		/// ApplicationConfigurationValueList alcv = new ApplicationConfigurationValueList();
		/// alcv["fish"] = @"C:\temp\fish.xml";  // ie: SET
		/// string fishPath = alcv["fish"];      // ie: GET
		/// </summary>
		public string this[string name]
		{
			get
			{
				int i = GetIndexByName(name);
				// A missing name and a stored null Value both return null here, so callers cannot
				// tell them apart.
				if ( i == -1 ) return null;
				return this[i].Value;

			}
			set
			{
				// Setting an unknown name appends a new entry, so a mistyped key adds an entry
				// rather than failing.
				int i = GetIndexByName(name);
				if ( i == -1 ) 
				{
					ApplicationConfigurationValue alv = new ApplicationConfigurationValue();
					alv.Name = name;
					// Add returns the new position, so the Value below lands on the entry just
					// created.
					i = Add(alv);
				}
				this[i].Value = value;
			}
		}

		/// <summary>
		/// A get accessor, which returns a default value if the value
		/// in the configuration object is null.
		/// </summary>
		public string this[string key, string defaultValue]
		{
			get
			{
				string stringValue = this[key];	
				// A key whose stored Value is null also gets the default, not only a missing key.
				if ( stringValue == null )
					return defaultValue;
				else
					return stringValue;
			}
		}

		/// <summary>
		/// Add an ApplicationConfigurationValue object instance
		/// to the collection.
		/// </summary>
		/// <param name="applicationConfigurationValue">An object instance holding a Name/Value pair.</param>
		public int Add( ApplicationConfigurationValue applicationConfigurationValue )
		{
			return List.Add( applicationConfigurationValue );
		}

		/// <summary>
		/// Removes an ApplicationConfigurationValue by 
		/// instance pointer.
		/// </summary>
		public void Remove(ApplicationConfigurationValue applicationConfigurationValue)
		{
			List.Remove( applicationConfigurationValue );
		}

		/// <summary>
		/// Pops back the index number for an existing 
		/// ApplicationConfigurationValue object instance.
		/// </summary>
		/// <param name="applicationConfigurationValue">An instance of the object you want to find the index of.</param>
		public int GetIndex( ApplicationConfigurationValue applicationConfigurationValue )
		{
			for ( int i = 0; i < Count; i++ ) 
			{
				// This compares references, so an equal-looking but separate instance is not
				// found.
				if ( this[i] == applicationConfigurationValue ) return i;
			}
			return -1;
		}
		
		/// <summary>
		/// Looks up the index for a given Name.
		/// </summary>
		public int GetIndexByName( string name )
		{
			for ( int i = 0; i < Count; i++ ) 
			{
				// Matching is exact and case-sensitive, and the first match wins, so with
				// duplicate names later entries are never read or written by name.
				if ( this[i].Name == name ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Inserts an object into the collection before the 
		/// member in the collection with the given index.
		/// </summary>
		public void Insert(int index, ApplicationConfigurationValue applicationConfigurationValue)
		{
			List.Insert( index, applicationConfigurationValue );
		}

		protected override void OnInsert( int index, Object value )
		{
			if ( ! (value is ApplicationConfigurationValue) )
				throw new ArgumentException("value must be of type ApplicationConfigurationValue.", "value");
		}

		protected override void OnRemove( int index, Object value )
		{
			if ( ! (value is ApplicationConfigurationValue) )
				throw new ArgumentException("value must be of type ApplicationConfigurationValue.", "value");
		}

		protected override void OnSet( int index, Object oldValue, Object newValue )
		{
			if ( ! (newValue is ApplicationConfigurationValue) )
				throw new ArgumentException("newValue must be of type ApplicationConfigurationValue.", "newValue");
		}

		protected override void OnValidate( Object value )
		{
			// The 'is' test is false for null, so null entries are rejected as well as other
			// types.
			if ( ! (value is ApplicationConfigurationValue) )
				throw new ArgumentException("value must be of type ApplicationConfigurationValue.");
		}
	}
}
