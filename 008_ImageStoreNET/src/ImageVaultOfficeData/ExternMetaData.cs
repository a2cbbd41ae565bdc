using System;

namespace ImageVaultOfficeData
{
    /// <summary>
    /// A metadata field of an album or an image; MetaDataType is the name of its MetaDataTypes value.
    /// </summary>
    public class ExternMetaData
    {
        public int MetaDataID { get; set; }
        public string Name { get; set; }
        public string TranslatedName { get; set; }
        public string Description { get; set; }
        public bool Mandatory { get; set; }
        public int MetaDataTypeID { get; set; }
        public string MetaDataTypeName { get; set; }
        public string MetaDataType { get; set; }
        /// <summary>
        /// Held as text whatever the field's MetaDataType.
        /// </summary>
        public string Value { get; set; }
    }
}
