using System;
using System.Web.Caching;

namespace ImageStoreNET.Classes.Data.Cache
{
    /// <summary>
    /// Cache dependency of a cached converted DataObject. The entry is removed from the cache when the
    /// <see cref="Notifier"/> reports a change of its DataObjectId and/or ConversionFormatId (0 matches all).
    /// </summary>
    internal class ConvertedDataObjectCacheDependency : CacheDependency
    {
        /// <summary>
        /// Static, so every dependency subscribes to this one notifier. That subscription keeps
        /// each dependency alive until DependencyDispose removes it.
        /// </summary>
        private static readonly CacheChangedNotifier _notifier = new CacheChangedNotifier();

        private readonly int _dataObjectId;
        private readonly int _conversionFormatId;

        /// <summary>
        /// The event source that invalidates the dependencies.
        /// </summary>
        public static CacheChangedNotifier Notifier
        {
            get { return _notifier; }
        }

        public ConvertedDataObjectCacheDependency(ConvertedDataObject convertedDataObject)
        {
            if (convertedDataObject == null) throw new ArgumentNullException("convertedDataObject");

            _dataObjectId = convertedDataObject.DataObjectId;
            _conversionFormatId = convertedDataObject.ConversionFormatId;

            // Subscribe before FinishInit so no change raised after construction is missed.
            // FinishInit must end a CacheDependency constructor.
            Notifier.CacheChanged += OnCacheChanged;
            FinishInit();
        }

        private void OnCacheChanged(object sender, ConvertedDataObjectCacheChangedEventArgs e)
        {
            // Zero in the event matches any id. For example, an event with DataObjectId 0 and
            // ConversionFormatId 7 drops every cached conversion in format 7.
            if ((e.DataObjectId == 0 || e.DataObjectId == _dataObjectId)
                && (e.ConversionFormatId == 0 || e.ConversionFormatId == _conversionFormatId))
            {
                NotifyDependencyChanged(this, EventArgs.Empty);
            }
        }

        protected override void DependencyDispose()
        {
            // Without this, the static event would keep calling and holding disposed dependencies.
            Notifier.CacheChanged -= OnCacheChanged;
            base.DependencyDispose();
        }

        /// <summary>
        /// Raises the changes that the dependencies listen to.
        /// </summary>
        internal class CacheChangedNotifier
        {
            public event EventHandler<ConvertedDataObjectCacheChangedEventArgs> CacheChanged;

            public void OnCacheChanged(ConvertedDataObjectCacheChangedEventArgs e)
            {
                // The local copy keeps a handler that unsubscribes after the null check from
                // turning the call into a null dereference.
                EventHandler<ConvertedDataObjectCacheChangedEventArgs> handler = CacheChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
        }
    }
}
