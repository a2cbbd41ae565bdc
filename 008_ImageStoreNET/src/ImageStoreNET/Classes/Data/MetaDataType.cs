/*
 * Describes one metadata type: id, name, how many values may be entered, the entry rule, the value
 * type and whether it is read-only. Only the id is settable after construction. The name is
 * translated on every read, and the id is also exposed as a MetaDataTypes enum value.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
    public class MetaDataType
    {
        /// <summary>
        /// Returns the runtime type of a shared parameterless instance, which is MetaDataType
        /// itself.
        /// </summary>
        public static Type Type { get { return _dummy.GetType(); } }
        public int MetaDataTypeId
        {
            get { return _metaDataTypeId; }
            set { _metaDataTypeId = value; }
        }
        public string Name { get { return _name; } }
        public int MaxNrOfMetaData { get { return _maxNrOfMetaData; } }
        public MustBeEnteredRules MustBeEnteredRules { get { return _mustBeEnteredRules; } }
        /// <summary>
        /// Translated on every access; not cached.
        /// </summary>
        public string TranslatedName { get { return TranslateClass.Translate(Name); } }
        public MetaDataTypeValueTypes ValueType { get { return _valueType; } }
        public bool ReadOnly { get { return _readOnly; } }

        /// <summary>
        /// A plain cast. The parameterless constructor leaves the id at -1, and the cast still
        /// succeeds whether or not a MetaDataTypes member has that value.
        /// </summary>
        public MetaDataTypes MetaDataTypeEnum { get { return (MetaDataTypes)MetaDataTypeId; } }

        private static MetaDataType _dummy = new MetaDataType();
        public MetaDataType()
        {
        }

        public MetaDataType(int metaDataTypeId, string name, int maxNrOfMetaData, MustBeEnteredRules mustBeEnteredRules, MetaDataTypeValueTypes valueType, bool readOnly)
        {

            _metaDataTypeId = metaDataTypeId;
            _name = name;
            _maxNrOfMetaData = maxNrOfMetaData;
            _mustBeEnteredRules = mustBeEnteredRules;
            _valueType = valueType;
            _readOnly = readOnly;
        }

        /// <summary>
        /// Defaults used by the parameterless constructor: id -1, Default entry rule, Undefined
        /// value type.
        /// </summary>
        private int _metaDataTypeId = -1;
        private string _name;
        private int _maxNrOfMetaData;
        private MustBeEnteredRules _mustBeEnteredRules = MustBeEnteredRules.Default;
        private MetaDataTypeValueTypes _valueType = MetaDataTypeValueTypes.Undefined;
        private bool _readOnly;
    }
}
