/*
 * An immutable pair of data object id and conversion format id with value equality. Two keys built
 * from the same ids are equal and have the same hash, so they can be used as dictionary or set
 * keys.
 */
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Scheduler
{
    /// <summary>
    /// Key of a converted data object: DataObjectId and ConversionFormatId.
    /// </summary>
    public class ConvertedDataObjectKey
    {
        private readonly int _dataObjectId;
        private readonly int _conversionFormatId;

        public ConvertedDataObjectKey(int dataObjectId, int conversionFormatId)
        {
            _dataObjectId = dataObjectId;
            _conversionFormatId = conversionFormatId;
        }

        /// <summary>
        /// Copies the two ids from the object; a null argument throws NullReferenceException when
        /// its properties are read.
        /// </summary>
        public ConvertedDataObjectKey(ConvertedDataObject convertedDataObject)
            : this(convertedDataObject.DataObjectId, convertedDataObject.ConversionFormatId)
        {
        }

        public int DataObjectId
        {
            get { return _dataObjectId; }
        }

        public int ConversionFormatId
        {
            get { return _conversionFormatId; }
        }

        public override bool Equals(object obj)
        {
            ConvertedDataObjectKey other = obj as ConvertedDataObjectKey;
            if (other == null) return false;

            return other._dataObjectId == _dataObjectId && other._conversionFormatId == _conversionFormatId;
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^: for ids 5 and 2 this gives (5*397)^2 = 1985^2 =
            // 1987.
            return _dataObjectId * 397 ^ _conversionFormatId;
        }
    }
}
