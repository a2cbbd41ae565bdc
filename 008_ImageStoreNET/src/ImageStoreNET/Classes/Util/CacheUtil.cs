using System;
using System.Collections;
using System.Web;
using System.Web.Caching;

namespace ImageStoreNET.Classes.Util
{
	#region CacheUtil
	/// <summary>
	/// Wrapper around the Caching class
	/// </summary>
	public class CacheUtil
	{

		/// <summary>
		/// Constructor overload that allows us to inject a cache into the constructor
		/// </summary>
		/// <param name="cache"></param>
		private CacheUtil(System.Web.Caching.Cache cache)
		{
			// Every instance member reads through _cache, so it must exist from construction on.
			if (cache == null)
			{
				throw new ArgumentNullException("cache");
			}
			this._cache = cache;
		}

		/// <summary>
		/// Instance that should be used to access cache
		/// </summary>
		public static CacheUtil Current
		{
			get
			{
				// A single instance is bound to HttpRuntime.Cache and created under a lock the
				// first time it is used. The second check stops two threads from both creating it.
				if (CacheUtil._current == null)
				{
					lock (InstanceLock)
					{
						if (CacheUtil._current == null)
						{
							CacheUtil._current = new CacheUtil(HttpRuntime.Cache);
						}
					}
				}
				return CacheUtil._current;
			}
		}

		/// <summary>
		/// Property to ease the syntax
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object this[string key]
		{
			get
			{
				// Empty keys are rejected as well as null ones, in both get and set.
				if (System.String.IsNullOrEmpty(key))
				{
					throw new ArgumentNullException("key");
				}
				return _cache[key];
			}
			set
			{
				if (System.String.IsNullOrEmpty(key))
				{
					throw new ArgumentNullException("key");
				}
				_cache[key] = value;
			}
		}

		/// <summary>
		/// Adds item to cache
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="dependencies"></param>
		/// <param name="absoluteExpiration"></param>
		/// <param name="slidingExpiration"></param>
		/// <param name="priority"></param>
		/// <param name="onRemoveCallback"></param>
		public object Add(
			string key,
			object value,
			CacheDependency dependencies,
			DateTime absoluteExpiration,
			TimeSpan slidingExpiration,
			CacheItemPriority priority,
			CacheItemRemovedCallback onRemoveCallback)
		{
			if (System.String.IsNullOrEmpty(key))
			{
				// Key is required to reference item added to cache afterwards
				throw new ArgumentException("Key should be set");
			}
			// Cache.Add leaves an existing entry in place and returns it, or null if the key was
			// new. Insert replaces the entry instead.
			return _cache.Add(
				key,
				value,
				dependencies,
				absoluteExpiration,
				slidingExpiration,
				priority,
				onRemoveCallback);
		}

		/// <summary>
		/// Inserts item into cache
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="dependencies"></param>
		/// <param name="onRemoveCallback"></param>
		public void Insert(
			string key,
			object value,
			CacheDependency dependencies,
			DateTime absoluteExpiration,
			TimeSpan slidingExpiration,
			CacheItemPriority priority,
			CacheItemRemovedCallback onRemoveCallback)
		{
			if (System.String.IsNullOrEmpty(key))
			{
				// Key is required to reference item added to cache afterwards
				throw new ArgumentException("Key should be set");
			}
			_cache.Insert(
				key,
				value,
				dependencies,
				absoluteExpiration,
				slidingExpiration,
				priority,
				onRemoveCallback);
		}

		/// <summary>
		/// Removes item from cache
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object Remove(string key)
		{
			if (System.String.IsNullOrEmpty(key))
			{
				// Key is required to reference item added to cache afterwards
				throw new ArgumentException("Key should be set");
			}
			// Returns the removed item, or null if the key was not cached.
			return HttpRuntime.Cache.Remove(key);
		}

		/// <summary>
		/// Returns an enumerator for scanning the items in cache
		/// </summary>
		/// <returns></returns>
		public IDictionaryEnumerator GetEnumerator()
		{
			return _cache.GetEnumerator();
		}

		#region static methods
		public static object GetFromCache(string key)
		{
			return CacheUtil.Current[key];
		}


		public static void AddToCache(
			string key,
			object value,
			CacheDependency dependencies,
			DateTime absoluteExpiration,
			TimeSpan slidingExpiration,
			CacheItemPriority priority,
			CacheItemRemovedCallback onRemoveCallback)
		{
			// The static wrapper discards Add's return value, so callers cannot tell whether an
			// existing entry was kept.
			CacheUtil.Current.Add(
				key,
				value,
				dependencies,
				absoluteExpiration,
				slidingExpiration,
				priority,
				onRemoveCallback);
		}

		public static void RemoveFromCache(string key)
		{
			CacheUtil.Current.Remove(key);
		}

		public static void InsertToCache(
			string key,
			object value,
			CacheDependency dependencies,
			DateTime absoluteExpiration,
			TimeSpan slidingExpiration,
			CacheItemPriority priority,
			CacheItemRemovedCallback onRemoveCallback)
		{
			CacheUtil.Current.Insert(
				key,
				value,
				dependencies,
				absoluteExpiration,
				slidingExpiration,
				priority,
				onRemoveCallback);
		}
		#endregion

		private static readonly object InstanceLock = new object();
		private static CacheUtil _current = null;
		private readonly Cache _cache = null;
	}
	#endregion
}
