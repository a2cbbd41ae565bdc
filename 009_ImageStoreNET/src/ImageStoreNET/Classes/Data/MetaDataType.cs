using System;


namespace ImageStoreNET.Classes.Data
{
	/// <summary>
	/// Describes one kind of metadata. All fields are set only by the constructor and exposed
	/// read-only.
	/// </summary>
	public class MetaDataType
	{
        #region Fields

        /// <summary>
        /// -1 is the id an instance made with the parameterless constructor reports.
        /// </summary>
        private int _metaDataTypeId = -1;
        private string _name;
        private int _maxNrOfMetaData = 0;
        private MustBeEnteredRules _mustBeEnteredRules = MustBeEnteredRules.Default;
        private MetaDataTypeValueTypes _valueType = MetaDataTypeValueTypes.Undefined;
        private bool _readOnly = false;

        #endregion Fields

        #region Properties
        
        public static Type Type
        {
            // _dummy is created with new MetaDataType(), so this is always typeof(MetaDataType).
            // The list classes compare item types against it.
            get { return _dummy.GetType(); }
        }

        public int MetaDataTypeId
        {
            get { return _metaDataTypeId; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int MaxNrOfMetaData
        {
            get { return _maxNrOfMetaData; }
        }

        public MustBeEnteredRules MustBeEnteredRules
        {
            get { return _mustBeEnteredRules; }
        }

        /// <summary>
        /// Returns a translated version of the MetaDataType's Name. The translated version is taken from the selected TransTable. 
        /// </summary>
        public string TranslatedName
        {
            // Translated on every read; nothing is cached.
            get { return TranslateClass.Translate(this.Name); }
        }

        /// <summary>
        /// Indicates the expected type of value.
        /// </summary>
        public MetaDataTypeValueTypes ValueType
        {
            get { return _valueType; }
        }

        /// <summary>
        /// Indicates whether the MetaData is to be edited by the end user. This value does not have any meaning when a MetaData is not
        /// mapped to the image.
        /// </summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
        }

        public MetaDataTypes MetaDataTypeEnum
        {
            // The cast does not check the value, so an id with no matching MetaDataTypes member
            // gives an unnamed enum value.
            get { return (MetaDataTypes)MetaDataTypeId; }
        }
        
        #endregion Properties

        #region Constructors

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

        #endregion Constructors

        #region Private fields

        /// <summary>
        /// Exists only so Type has an instance to call GetType on.
        /// </summary>
        private static MetaDataType _dummy = new MetaDataType();

        #endregion
    }
}
