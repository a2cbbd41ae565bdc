namespace QuasaRo.Uploader.ExternDataServiceProxy {
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AuthenticationMode", Namespace="http://tempuri.org/")]
    public enum AuthenticationMode : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Windows = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Passport = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forms = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ExternDataServiceProxy.ExternDataServiceSoap")]
    public interface ExternDataServiceSoap {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetImage", ReplyAction="*")]
        System.IAsyncResult BeginGetImage(GetImageRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetImageResponse EndGetImage(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetAlbums", ReplyAction="*")]
        System.IAsyncResult BeginGetAlbums(GetAlbumsRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetAlbumsResponse EndGetAlbums(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetImagesByAlbum", ReplyAction="*")]
        System.IAsyncResult BeginGetImagesByAlbum(GetImagesByAlbumRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetImagesByAlbumResponse EndGetImagesByAlbum(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetCategories", ReplyAction="*")]
        System.IAsyncResult BeginGetCategories(GetCategoriesRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetCategoriesResponse EndGetCategories(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/UpdateImage", ReplyAction="*")]
        System.IAsyncResult BeginUpdateImage(UpdateImageRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        UpdateImageResponse EndUpdateImage(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/DeleteImage", ReplyAction="*")]
        System.IAsyncResult BeginDeleteImage(int imageID, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        bool EndDeleteImage(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetTranslatedStrings", ReplyAction="*")]
        System.IAsyncResult BeginGetTranslatedStrings(GetTranslatedStringsRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetTranslatedStringsResponse EndGetTranslatedStrings(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/Login", ReplyAction="*")]
        System.IAsyncResult BeginLogin(LoginRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        LoginResponse EndLogin(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IsAuthenticated", ReplyAction="*")]
        System.IAsyncResult BeginIsAuthenticated(System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        bool EndIsAuthenticated(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetAuthenticationMode", ReplyAction="*")]
        System.IAsyncResult BeginGetAuthenticationMode(System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        AuthenticationMode EndGetAuthenticationMode(System.IAsyncResult result);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetSessionID", ReplyAction="*")]
        System.IAsyncResult BeginGetSessionID(GetSessionIDRequest request, System.AsyncCallback callback, object asyncState);
        
        /// <remarks/>
        GetSessionIDResponse EndGetSessionID(System.IAsyncResult result);
    }
}
