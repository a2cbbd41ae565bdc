namespace QuasaRo.Uploader.ExternDataServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetImageRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetImage", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetImageRequestBody Body;
        
        public GetImageRequest() {
        }
        
        public GetImageRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetImageRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetImageRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int imageID;
        
        public GetImageRequestBody() {
        }
        
        public GetImageRequestBody(int imageID) {
            this.imageID = imageID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetImageResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetImageResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetImageResponseBody Body;
        
        public GetImageResponse() {
        }
        
        public GetImageResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetImageResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetImageResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData GetImageResult;
        
        public GetImageResponseBody() {
        }
        
        public GetImageResponseBody(QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData GetImageResult) {
            this.GetImageResult = GetImageResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetAlbumsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetAlbums", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsRequestBody Body;
        
        public GetAlbumsRequest() {
        }
        
        public GetAlbumsRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GetAlbumsRequestBody {
        
        public GetAlbumsRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetImagesByAlbumRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int albumID;
        
        public GetImagesByAlbumRequestBody() {
        }
        
        public GetImagesByAlbumRequestBody(int albumID) {
            this.albumID = albumID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetImagesByAlbumResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData> GetImagesByAlbumResult;
        
        public GetImagesByAlbumResponseBody() {
        }
        
        public GetImagesByAlbumResponseBody(System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternImageData> GetImagesByAlbumResult) {
            this.GetImagesByAlbumResult = GetImagesByAlbumResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetCategoriesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetCategoriesResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetCategoriesResponseBody Body;
        
        public GetCategoriesResponse() {
        }
        
        public GetCategoriesResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetCategoriesResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetCategoriesResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> GetCategoriesResult;
        
        public GetCategoriesResponseBody() {
        }
        
        public GetCategoriesResponseBody(System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> GetCategoriesResult) {
            this.GetCategoriesResult = GetCategoriesResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class UpdateImageResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="UpdateImageResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageResponseBody Body;
        
        public UpdateImageResponse() {
        }
        
        public UpdateImageResponse(QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class UpdateImageResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool UpdateImageResult;
        
        public UpdateImageResponseBody() {
        }
        
        public UpdateImageResponseBody(bool UpdateImageResult) {
            this.UpdateImageResult = UpdateImageResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetTranslatedStringsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetTranslatedStrings", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetTranslatedStringsRequestBody Body;
        
        public GetTranslatedStringsRequest() {
        }
        
        public GetTranslatedStringsRequest(QuasaRo.Uploader.ExternDataServiceProxy.GetTranslatedStringsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GetTranslatedStringsRequestBody {
        
        public GetTranslatedStringsRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetTranslatedStringsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetTranslatedStringsResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetTranslatedStringsResponseBody Body;
        
        public GetTranslatedStringsResponse() {
        }
        
        public GetTranslatedStringsResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetTranslatedStringsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetTranslatedStringsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternDataTranslatedText> GetTranslatedStringsResult;
        
        public GetTranslatedStringsResponseBody() {
        }
        
        public GetTranslatedStringsResponseBody(System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternDataTranslatedText> GetTranslatedStringsResult) {
            this.GetTranslatedStringsResult = GetTranslatedStringsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LoginRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Login", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.LoginRequestBody Body;
        
        public LoginRequest() {
        }
        
        public LoginRequest(QuasaRo.Uploader.ExternDataServiceProxy.LoginRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class LoginRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string username;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string password;
        
        public LoginRequestBody() {
        }
        
        public LoginRequestBody(string username, string password) {
            this.username = username;
            this.password = password;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LoginResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LoginResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.LoginResponseBody Body;
        
        public LoginResponse() {
        }
        
        public LoginResponse(QuasaRo.Uploader.ExternDataServiceProxy.LoginResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class LoginResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string LoginResult;
        
        public LoginResponseBody() {
        }
        
        public LoginResponseBody(string LoginResult) {
            this.LoginResult = LoginResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class GetSessionIDRequestBody {
        
        public GetSessionIDRequestBody() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetSessionIDResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetSessionIDResponse", Namespace="http://tempuri.org/", Order=0)]
        public QuasaRo.Uploader.ExternDataServiceProxy.GetSessionIDResponseBody Body;
        
        public GetSessionIDResponse() {
        }
        
        public GetSessionIDResponse(QuasaRo.Uploader.ExternDataServiceProxy.GetSessionIDResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetSessionIDResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetSessionIDResult;
        
        public GetSessionIDResponseBody() {
        }
        
        public GetSessionIDResponseBody(string GetSessionIDResult) {
            this.GetSessionIDResult = GetSessionIDResult;
        }
    }
}
