namespace QuasaRo.Uploader.ExternDataServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternAlbumData", Namespace="http://tempuri.org/")]
    public class ExternAlbumData {
        
        private int AlbumIDField;
        
        private string NameField;
        
        private int ParentAlbumIDField;
        
        private System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> MetadataField;
        
        private System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> CategoriesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int AlbumID {
            get {
                return this.AlbumIDField;
            }
            set {
                this.AlbumIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int ParentAlbumID {
            get {
                return this.ParentAlbumIDField;
            }
            set {
                this.ParentAlbumIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> Metadata {
            get {
                return this.MetadataField;
            }
            set {
                this.MetadataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> Categories {
            get {
                return this.CategoriesField;
            }
            set {
                this.CategoriesField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternImageData", Namespace="http://tempuri.org/")]
    public class ExternImageData {
        
        private int ImageIDField;
        
        private string FilenameField;
        
        private string OriginalFilenameField;
        
        private System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternConversioFormatData> ConversionFormatsField;
        
        private System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> MetadataField;
        
        private QuasaRo.Uploader.ExternDataServiceProxy.ArrayOfString CategoriesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int ImageID {
            get {
                return this.ImageIDField;
            }
            set {
                this.ImageIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Filename {
            get {
                return this.FilenameField;
            }
            set {
                this.FilenameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string OriginalFilename {
            get {
                return this.OriginalFilenameField;
            }
            set {
                this.OriginalFilenameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternConversioFormatData> ConversionFormats {
            get {
                return this.ConversionFormatsField;
            }
            set {
                this.ConversionFormatsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> Metadata {
            get {
                return this.MetadataField;
            }
            set {
                this.MetadataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public QuasaRo.Uploader.ExternDataServiceProxy.ArrayOfString Categories {
            get {
                return this.CategoriesField;
            }
            set {
                this.CategoriesField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternMetaData", Namespace="http://tempuri.org/")]
    public class ExternMetaData {
        
        private int MetaDataIDField;
        
        private string NameField;
        
        private string TranslatedNameField;
        
        private string DescriptionField;
        
        private bool MandatoryField;
        
        private int MetaDataTypeIDField;
        
        private string MetaDataTypeNameField;
        
        private string MetaDataTypeField;
        
        private string ValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int MetaDataID {
            get {
                return this.MetaDataIDField;
            }
            set {
                this.MetaDataIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string TranslatedName {
            get {
                return this.TranslatedNameField;
            }
            set {
                this.TranslatedNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public bool Mandatory {
            get {
                return this.MandatoryField;
            }
            set {
                this.MandatoryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public int MetaDataTypeID {
            get {
                return this.MetaDataTypeIDField;
            }
            set {
                this.MetaDataTypeIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string MetaDataTypeName {
            get {
                return this.MetaDataTypeNameField;
            }
            set {
                this.MetaDataTypeNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string MetaDataType {
            get {
                return this.MetaDataTypeField;
            }
            set {
                this.MetaDataTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternCategory", Namespace="http://tempuri.org/")]
    public class ExternCategory {
        
        private int CategoryIDField;
        
        private string NameField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int CategoryID {
            get {
                return this.CategoryIDField;
            }
            set {
                this.CategoryIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternConversioFormatData", Namespace="http://tempuri.org/")]
    public class ExternConversioFormatData {
        
        private int ConversionFormatIDField;
        
        private string NameField;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int ConversionFormatID {
            get {
                return this.ConversionFormatIDField;
            }
            set {
                this.ConversionFormatIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ExternDataTranslatedText", Namespace="http://tempuri.org/")]
    public class ExternDataTranslatedText {
        
        private string KeyField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://tempuri.org/", ItemName="string")]
    public class ArrayOfString : System.Collections.ObjectModel.ObservableCollection<string> {
    }
}
