/*
 * Event data naming the data object and conversion format that a converted-object cache change
 * concerns, as two public integer fields.
 */
using System;

namespace ImageStoreNET.Classes.Data.Cache
{
    class ConvertedDataObjectCacheChangedEventArgs : EventArgs
    {
        public int DataObjectId;
        public int ConversionFormatId;

        public ConvertedDataObjectCacheChangedEventArgs(int dataObjectId, int conversionFormatId)
        {
            DataObjectId = dataObjectId;
            ConversionFormatId = conversionFormatId;
        }
    }
}
