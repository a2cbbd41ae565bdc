using System;
using System.Web.Caching;
using log4net;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Classes.Data.Cache
{
    /// <summary>
    /// Cache for converted DataObject's. Every entry has a dependency against the database. The dependencies
    /// are explicity set during add and remove.
    /// </summary>
    /// <remarks>
    /// Only use this if caching or the call to the thumbnail folder is disabled. Else the image path should
    /// remain in cache. Use the caching layer and let it manage the cache and check for changes in the file
    /// systems ddl.
    /// </remarks>
    public static class ConvertedDataObjectCache
    {
        /// <summary>
        /// Read once when the type is initialised, so a later change to the configured timeout has
        /// no effect until the application restarts.
        /// </summary>
        private static readonly TimeSpan ConvertedDataObjectSlidingCacheTimeout = TimeSpan.FromMinutes(DataFactory.Instance.ConvertedDataObjectsCacheTimeout);
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConvertedDataObjectCache));
        private static readonly object GetOrPopulateCacheLock = new object();

        /// <summary>
        /// If the requested combination of <paramref name="dataObjectId"/> and 
        /// <paramref name="conversionFormatId"/> exists in cache use that to return a result.
        /// Else request db and populate cache e.g. add to cache.
        /// </summary>
        public static ConvertedDataObject GetOrPopulateCache(int dataObjectId, int conversionFormatId, Func<ConvertedDataObject> populateFunc)
        {
            // The first lookup is not locked, so cache hits never wait on the lock.
            var cdo = Get(dataObjectId, conversionFormatId);
            if (cdo == null) // populate
            {
                // One lock covers every key. A slow populateFunc therefore blocks population of
                // all other entries, not just this one.
                lock (GetOrPopulateCacheLock)
                {
                    // Checking again inside the lock means that when several threads miss the same
                    // key at once, only the first of them runs populateFunc.
                    cdo = Get(dataObjectId, conversionFormatId);
                    if (cdo == null)
                    {
                        cdo = populateFunc();
                        // A null result is not cached, so a lookup that finds nothing runs
                        // populateFunc again on every call.
                        if (cdo != null)
                            ConvertedDataObjectCache.Add(cdo);
                    }
                }
            }
            return cdo;
        }


        public static void RemoveCacheBasedOnDataObjectId(int dataObjectId)
        {
            if (dataObjectId <= 0) throw new ArgumentException("You have to specify a dataObjectId to remove");
            if (Log.IsDebugEnabled)
                Log.Debug("RemoveCacheBasedOnDataObjectId " + dataObjectId);

            // Only half of the key is known here, so removal goes through the dependency notifier
            // rather than by key. The 0 fills the unspecified half; GetKey rejects 0, so no real
            // entry has it.
            var eventArgs = new ConvertedDataObjectCacheChangedEventArgs(dataObjectId, 0);
            ConvertedDataObjectCacheDependency.Notifier.OnCacheChanged(eventArgs);
        }

        public static void RemoveCacheBasedOnConversionFormatId(int conversionFormatId)
        {
            if (conversionFormatId <= 0) throw new ArgumentException("You have to specify a conversionFormatId to remove");
            if (Log.IsDebugEnabled)
                Log.Debug("RemoveCacheBasedOnConversionFormatId " + conversionFormatId);

            var eventArgs = new ConvertedDataObjectCacheChangedEventArgs(0, conversionFormatId);
            ConvertedDataObjectCacheDependency.Notifier.OnCacheChanged(eventArgs);
        }

        public static void RemoveAll()
        {
            if (Log.IsDebugEnabled)
                Log.Debug("RemoveAll");

            var eventArgs = new ConvertedDataObjectCacheChangedEventArgs(0, 0);
            ConvertedDataObjectCacheDependency.Notifier.OnCacheChanged(eventArgs);
        }

        public static void RemoveCache(int dataObjectId, int conversionFormatId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(string.Format("RemoveCache {0},{1}", dataObjectId, conversionFormatId));

            // Throws ArgumentException through GetKey if either id is not positive.
            CacheUtil.RemoveFromCache(GetKey(dataObjectId, conversionFormatId));
        }

        public static void UpdateCache(int dataObjectId, int conversionFormatId, string path)
        {
            if (Log.IsDebugEnabled)
                Log.Debug(string.Format("UpdateCache {0},{1},'{2}'", dataObjectId, conversionFormatId, path));

            string key = GetKey(dataObjectId, conversionFormatId);
            var cachedDataObject = CacheUtil.GetFromCache(key) as ConvertedDataObject;

            if (cachedDataObject == null)
            {
                cachedDataObject = new ConvertedDataObject(dataObjectId, conversionFormatId, path);
                ConvertedDataObjectCache.Add(cachedDataObject);
            }
            else
            {
                // The cached instance is changed in place and not re-added. Its sliding timeout
                // and dependency stay as they were, and every holder of the object sees the new
                // path.
                cachedDataObject.Path = path;
            }
        }

        internal static void Add(ConvertedDataObject convertedDataObject)
        {
            string key = GetKey(convertedDataObject.DataObjectId, convertedDataObject.ConversionFormatId);
            // The removal callback is attached only if debug logging is on when the item is added.
            // Turning logging on later does not affect entries already in the cache.
            CacheItemRemovedCallback callback = null; // No nice way to log that a cache item was evicted by cache policy.
            if (Log.IsDebugEnabled)
            {
                callback = new CacheItemRemovedCallback(LogRemoveActivity); 
                Log.Debug("Add " + key);
            }
            // Each entry gets its own dependency built from the object, a sliding timeout and no
            // absolute expiry.
            CacheUtil.AddToCache(key, convertedDataObject, new ConvertedDataObjectCacheDependency(convertedDataObject),
                System.Web.Caching.Cache.NoAbsoluteExpiration, ConvertedDataObjectSlidingCacheTimeout, CacheItemPriority.Normal,
                callback);
        }

        public static void Insert(ConvertedDataObject convertedDataObject)
        {
            string key = GetKey(convertedDataObject.DataObjectId, convertedDataObject.ConversionFormatId);
            CacheItemRemovedCallback callback = null; // No nice way to log that a cache item was evicted by cache policy.
            if (Log.IsDebugEnabled)
            {
                callback = new CacheItemRemovedCallback(LogRemoveActivity);
                Log.Debug("Insert " + key);
            }
            CacheUtil.InsertToCache(key, convertedDataObject, new ConvertedDataObjectCacheDependency(convertedDataObject),
                System.Web.Caching.Cache.NoAbsoluteExpiration, ConvertedDataObjectSlidingCacheTimeout, CacheItemPriority.Normal,
                callback);
        }

        /// <summary>
        /// Runs for every removal reason, including expiry and memory pressure, not only for
        /// explicit removals. The value may be null.
        /// </summary>
        static void LogRemoveActivity(string key, object value, CacheItemRemovedReason reason)
        {
            // There is no nasy way to get only called when an item is explicity Removed.
            var cdo = value as ConvertedDataObject;
            string msg;
            if (cdo != null)
                msg = "Removed cache item " + key + ": " +
                            cdo.DataObjectId + "," + cdo.ConversionFormatId + ", Reason:" + reason;
            else
                msg = "Removed cache item " + key + ": " + "value is null, Reason:" + reason;
            Log.Debug(msg);
        }

        private static string GetKey(int dataObjectId, int conversionFormatId)
        {
            // Both ids must be positive, so Get, Add, Insert, RemoveCache and UpdateCache all
            // throw for 0 or negative ids.
            if (dataObjectId <= 0 || conversionFormatId <= 0)
                throw new ArgumentException("You must specify both dataObjectId and conversionFormatId");
            // For example, dataObjectId 12 and conversionFormatId 3 give the key "IV:CDO:12,3".
            return "IV:CDO:" + dataObjectId + "," + conversionFormatId;
        }

        public static ConvertedDataObject Get(int dataObjectId, int conversionFormatId)
        {
            string key = GetKey(dataObjectId, conversionFormatId);
            var cdo = CacheUtil.GetFromCache(key) as ConvertedDataObject;
            return cdo;
        }
    }
}
