namespace QuasaRo.Uploader.ExternDataServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetAlbumsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetAlbumsResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsResponseBody Body;
        
        public GetAlbumsResponse() {
        }
        
        public GetAlbumsResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetAlbumsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternAlbumData> GetAlbumsResult;
        
        public GetAlbumsResponseBody() {
        }
        
        public GetAlbumsResponseBody(System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternAlbumData> GetAlbumsResult) {
            this.GetAlbumsResult = GetAlbumsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetImagesByAlbumRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetImagesByAlbum", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumRequestBody Body;
        
        public GetImagesByAlbumRequest() {
        }
        
        public GetImagesByAlbumRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetImagesByAlbumResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetImagesByAlbumResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumResponseBody Body;
        
        public GetImagesByAlbumResponse() {
        }
        
        public GetImagesByAlbumResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetCategoriesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCategories", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetCategoriesRequestBody Body;
        
        public GetCategoriesRequest() {
        }
        
        public GetCategoriesRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetCategoriesRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GetCategoriesRequestBody {
        
        public GetCategoriesRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UpdateImageRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="UpdateImage", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageRequestBody Body;
        
        public UpdateImageRequest() {
        }
        
        public UpdateImageRequest(QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class UpdateImageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int imageID;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public int albumID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> metaData;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> categories;
        
        public UpdateImageRequestBody() {
        }
        
        public UpdateImageRequestBody(int imageID, int albumID, System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> metaData, System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> categories) {
            this.imageID = imageID;
            this.albumID = albumID;
            this.metaData = metaData;
            this.categories = categories;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetSessionIDRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSessionID", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetSessionIDRequestBody Body;
        
        public GetSessionIDRequest() {
        }
        
        public GetSessionIDRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetSessionIDRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetImagesByAlbumCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetImagesByAlbumCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData> Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData>)(this.results[0]));
            }
        }
    }
}
