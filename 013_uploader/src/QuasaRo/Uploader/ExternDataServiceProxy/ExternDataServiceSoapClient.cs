namespace QuasaRo.Uploader.ExternDataServiceProxy {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LoginCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public LoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class GetAlbumsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public GetAlbumsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternAlbumData> Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternAlbumData>)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UpdateImageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public UpdateImageCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ExternDataServiceSoapClient : System.ServiceModel.ClientBase<QuasaRo.Uploader.ExternDataServiceProxy.ExternDataServiceSoap> {
        
        private BeginOperationDelegate onBeginLoginDelegate;
        
        private EndOperationDelegate onEndLoginDelegate;
        
        private System.Threading.SendOrPostCallback onLoginCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetAlbumsDelegate;
        
        private EndOperationDelegate onEndGetAlbumsDelegate;
        
        private System.Threading.SendOrPostCallback onGetAlbumsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetImagesByAlbumDelegate;
        
        private EndOperationDelegate onEndGetImagesByAlbumDelegate;
        
        private System.Threading.SendOrPostCallback onGetImagesByAlbumCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateImageDelegate;
        
        private EndOperationDelegate onEndUpdateImageDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateImageCompletedDelegate;
        
        public ExternDataServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<QuasaRo.Uploader.ExternDataServiceProxy.LoginCompletedEventArgs> LoginCompleted;
        
        public event System.EventHandler<QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsCompletedEventArgs> GetAlbumsCompleted;
        
        public event System.EventHandler<QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumCompletedEventArgs> GetImagesByAlbumCompleted;
        
        public event System.EventHandler<QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageCompletedEventArgs> UpdateImageCompleted;
        
        private System.IAsyncResult OnBeginLogin(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string username = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            return base.Channel.BeginLogin(new QuasaRo.Uploader.ExternDataServiceProxy.LoginRequest(new QuasaRo.Uploader.ExternDataServiceProxy.LoginRequestBody(username, password)), callback, asyncState);
        }
        
        private object[] OnEndLogin(System.IAsyncResult result) {
            QuasaRo.Uploader.ExternDataServiceProxy.LoginResponse retVal = base.Channel.EndLogin(result);
            return new object[] {
                    retVal.Body.LoginResult};
        }
        
        private void OnLoginCompleted(object state) {
            if ((this.LoginCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.LoginCompleted(this, new QuasaRo.Uploader.ExternDataServiceProxy.LoginCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LoginAsync(string username, string password) {
            if ((this.onBeginLoginDelegate == null)) {
                this.onBeginLoginDelegate = new BeginOperationDelegate(this.OnBeginLogin);
            }
            if ((this.onEndLoginDelegate == null)) {
                this.onEndLoginDelegate = new EndOperationDelegate(this.OnEndLogin);
            }
            if ((this.onLoginCompletedDelegate == null)) {
                this.onLoginCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLoginCompleted);
            }
            base.InvokeAsync(this.onBeginLoginDelegate, new object[] {username, password}, this.onEndLoginDelegate, this.onLoginCompletedDelegate, null);
        }
        
        private System.IAsyncResult OnBeginGetAlbums(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAlbums(new QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsRequest(new QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsRequestBody()), callback, asyncState);
        }
        
        private object[] OnEndGetAlbums(System.IAsyncResult result) {
            QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsResponse retVal = base.Channel.EndGetAlbums(result);
            return new object[] {
                    retVal.Body.GetAlbumsResult};
        }
        
        private void OnGetAlbumsCompleted(object state) {
            if ((this.GetAlbumsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetAlbumsCompleted(this, new QuasaRo.Uploader.ExternDataServiceProxy.GetAlbumsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAlbumsAsync() {
            if ((this.onBeginGetAlbumsDelegate == null)) {
                this.onBeginGetAlbumsDelegate = new BeginOperationDelegate(this.OnBeginGetAlbums);
            }
            if ((this.onEndGetAlbumsDelegate == null)) {
                this.onEndGetAlbumsDelegate = new EndOperationDelegate(this.OnEndGetAlbums);
            }
            if ((this.onGetAlbumsCompletedDelegate == null)) {
                this.onGetAlbumsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAlbumsCompleted);
            }
            base.InvokeAsync(this.onBeginGetAlbumsDelegate, new object[0], this.onEndGetAlbumsDelegate, this.onGetAlbumsCompletedDelegate, null);
        }
        
        private System.IAsyncResult OnBeginGetImagesByAlbum(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int albumID = ((int)(inValues[0]));
            return base.Channel.BeginGetImagesByAlbum(new QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumRequest(new QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumRequestBody(albumID)), callback, asyncState);
        }
        
        private object[] OnEndGetImagesByAlbum(System.IAsyncResult result) {
            QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumResponse retVal = base.Channel.EndGetImagesByAlbum(result);
            return new object[] {
                    retVal.Body.GetImagesByAlbumResult};
        }
        
        private void OnGetImagesByAlbumCompleted(object state) {
            if ((this.GetImagesByAlbumCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetImagesByAlbumCompleted(this, new QuasaRo.Uploader.ExternDataServiceProxy.GetImagesByAlbumCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetImagesByAlbumAsync(int albumID) {
            if ((this.onBeginGetImagesByAlbumDelegate == null)) {
                this.onBeginGetImagesByAlbumDelegate = new BeginOperationDelegate(this.OnBeginGetImagesByAlbum);
            }
            if ((this.onEndGetImagesByAlbumDelegate == null)) {
                this.onEndGetImagesByAlbumDelegate = new EndOperationDelegate(this.OnEndGetImagesByAlbum);
            }
            if ((this.onGetImagesByAlbumCompletedDelegate == null)) {
                this.onGetImagesByAlbumCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetImagesByAlbumCompleted);
            }
            base.InvokeAsync(this.onBeginGetImagesByAlbumDelegate, new object[] {albumID}, this.onEndGetImagesByAlbumDelegate, this.onGetImagesByAlbumCompletedDelegate, null);
        }
        
        private System.IAsyncResult OnBeginUpdateImage(object[] inValues, System.AsyncCallback callback, object asyncState) {
            int imageID = ((int)(inValues[0]));
            int albumID = ((int)(inValues[1]));
            System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> metaData = ((System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData>)(inValues[2]));
            System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> categories = ((System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory>)(inValues[3]));
            return base.Channel.BeginUpdateImage(new QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageRequest(new QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageRequestBody(imageID, albumID, metaData, categories)), callback, asyncState);
        }
        
        private object[] OnEndUpdateImage(System.IAsyncResult result) {
            QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageResponse retVal = base.Channel.EndUpdateImage(result);
            return new object[] {
                    retVal.Body.UpdateImageResult};
        }
        
        private void OnUpdateImageCompleted(object state) {
            if ((this.UpdateImageCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateImageCompleted(this, new QuasaRo.Uploader.ExternDataServiceProxy.UpdateImageCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateImageAsync(int imageID, int albumID, System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternMetaData> metaData, System.Collections.ObjectModel.ObservableCollection<QuasaRo.Uploader.ExternDataServiceProxy.ExternCategory> categories) {
            if ((this.onBeginUpdateImageDelegate == null)) {
                this.onBeginUpdateImageDelegate = new BeginOperationDelegate(this.OnBeginUpdateImage);
            }
            if ((this.onEndUpdateImageDelegate == null)) {
                this.onEndUpdateImageDelegate = new EndOperationDelegate(this.OnEndUpdateImage);
            }
            if ((this.onUpdateImageCompletedDelegate == null)) {
                this.onUpdateImageCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateImageCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateImageDelegate, new object[] {imageID, albumID, metaData, categories}, this.onEndUpdateImageDelegate, this.onUpdateImageCompletedDelegate, null);
        }
    }
}
