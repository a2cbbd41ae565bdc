/*
 * Stores Rights objects in a case-insensitive Hashtable under string keys built from an album id
 * or a rights type plus a user name. The int and RightsType indexers and Add overloads build their
 * keys through the two CreateKey helpers, and the Album/User overloads forward Id and Name to
 * them.
 */
using System.Collections;

using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.Classes.Data
{
	public class AlbumRightsHashtable : Hashtable
	{
		/// <summary>
		/// The culture-aware ignore-case comparer makes "5_Bob" and "5_bob" one key, so user names
		/// that differ only in case share one entry.
		/// </summary>
		public AlbumRightsHashtable() : base(System.StringComparer.CurrentCultureIgnoreCase)
		{ }

		public Rights this[int albumId, string username]
		{
			// A missing key yields null from the Hashtable, so the getter returns null rather than
			// throwing.
			get { return (Rights) base[CreateKey(albumId, username)]; }
			set { base[CreateKey(albumId, username)] = value; }
		}

		public Rights this[Album album, User user]
		{
			get { return this[album.Id, user.Name]; }
			set { this[album.Id, user.Name] = value; }
		}

		public Rights this[RightsType type, string username]
		{
			get { return (Rights)base[CreateKey(type, username)]; }
			set { base[CreateKey(type, username)] = value; }
		}

		public Rights this[RightsType type, User user]
		{
			get { return this[type, user.Name]; }
			set { this[type, user.Name] = value; }
		}

		public void Add(int albumId, string username, Rights rights)
		{
			// Hashtable.Add throws on a duplicate key; use the indexer setter to overwrite an
			// entry.
			base.Add(CreateKey(albumId, username), rights);
		}

		public void Add(Rights rights, string username)
		{
			base.Add(CreateKey(rights.RightsType, username), rights);
		}

		public override void Add(object key, object value)
		{
			if (!(key is Rights))
				throw new System.NotSupportedException("Can't add items with key-type " + key.GetType().FullName + " to this collection.");
			if (!(value is string))
				throw new System.NotSupportedException("Can't add items with value-type " + value.GetType().FullName + " to this collection.");

			Add(key as Rights, (string)value);
		}

		static string CreateKey(RightsType type, string username)
		{
			// The "T" separator keeps type keys apart from album keys: type value 3 with user ann
			// gives "3Tann", while album 3 gives "3_ann".
			return ((int)type) + "T" + username;
		}

		static string CreateKey(int albumId, string username)
		{
			return albumId + "_" + username;
		}
	}
}
