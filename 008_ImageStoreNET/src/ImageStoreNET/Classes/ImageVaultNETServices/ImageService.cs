/*
 * Exposes the remote image service's SOAP operations (thumbnails, conversion, effects, metadata
 * lookup, copying and session clean-up) as typed C# methods on a client proxy built on
 * SoapHttpClientProtocol. Most operations have three entry points: a blocking method, and a
 * Begin/End pair for asynchronous use where the IAsyncResult from Begin must be handed back to the
 * matching End. Each entry point packs its arguments into an object array in declaration order,
 * hands it to the inherited Invoke, BeginInvoke or EndInvoke, and casts the first result element
 * to the declared return type. Every operation takes a SessionID. CleanUp differs from the others
 * because it catches failures and reports them as false instead of throwing.
 */
#pragma warning disable 1591

namespace ImageStoreNET.Classes.ImageVaultNETServices {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ImageServiceSoap", Namespace="http://www.vendor.example/imagestorews")]
    public class ImageService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <remarks/>
        internal ImageService() {
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/MakeThumbnail", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string MakeThumbnail(string UploadID, int Width, string SessionID) {
            // The operation name string selects the SOAP method, and the array order must match
            // the parameter order of the attributed method, because the inherited serializer maps
            // values to the wrapped request element by position; SOAP faults and transport errors
            // surface here as exceptions.
            object[] results = this.Invoke("MakeThumbnail", new object[] {
                        UploadID,
                        Width,
                        SessionID});
            // The response array carries the operation's return value first, so element zero is
            // the string the service returned.
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginMakeThumbnail(string UploadID, int Width, string SessionID, System.AsyncCallback callback, object asyncState) {
            // Returns at once without waiting for the response; the callback runs when the call
            // completes, and asyncState comes back through the IAsyncResult's AsyncState.
            return this.BeginInvoke("MakeThumbnail", new object[] {
                        UploadID,
                        Width,
                        SessionID}, callback, asyncState);
        }

        /// <remarks/>
        public string EndMakeThumbnail(System.IAsyncResult asyncResult) {
            // Blocks until the call started by BeginMakeThumbnail has finished, and rethrows any
            // fault or transport error from that call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/ConvertImage", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ConvertImage(string Filename, string Parameters, bool Temp, string SessionID, string Scope) {
            // Temp and Scope are passed through unchanged; this proxy gives them no meaning of its
            // own.
            object[] results = this.Invoke("ConvertImage", new object[] {
                        Filename,
                        Parameters,
                        Temp,
                        SessionID,
                        Scope});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginConvertImage(string Filename, string Parameters, bool Temp, string SessionID, string Scope, System.AsyncCallback callback, object asyncState) {
            // The argument order matches ConvertImage, so both entry points send the same request
            // shape.
            return this.BeginInvoke("ConvertImage", new object[] {
                        Filename,
                        Parameters,
                        Temp,
                        SessionID,
                        Scope}, callback, asyncState);
        }

        /// <remarks/>
        public string EndConvertImage(System.IAsyncResult asyncResult) {
            // Any exception from the asynchronous ConvertImage call is raised here, not in
            // BeginConvertImage.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/ConvertImageToFormat", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ConvertImageToFormat(string Filename, ImageStoreNET.Classes.Data.ConversionFormat Format, ImageStoreNET.Classes.Data.ImageStorageTypes Type, string SessionID, string Scope) {
            // The two enum arguments are written into the XML by the serializer as their member
            // names, not as numbers.
            object[] results = this.Invoke("ConvertImageToFormat", new object[] {
                        Filename,
                        Format,
                        Type,
                        SessionID,
                        Scope});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginConvertImageToformat(string Filename, ImageStoreNET.Classes.Data.ConversionFormat format, ImageStoreNET.Classes.Data.ImageStorageTypes Type, string SessionID, string Scope, System.AsyncCallback callback, object asyncState) {
            // This Begin method has no SOAP attribute of its own, so the "ConvertImageToFormat"
            // string is what ties it to the attributed synchronous method's metadata; the
            // lower-case parameter and method names have no effect on the request.
            return this.BeginInvoke("ConvertImageToFormat", new object[] {
                        Filename,
                        format,
                        Type,
                        SessionID,
                        Scope}, callback, asyncState);
        }

        /// <remarks/>
        public string EndConvertImageToformat(System.IAsyncResult asyncResult) {
            // Pass only the IAsyncResult returned by BeginConvertImageToformat; a result from
            // another operation does not belong to this call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/ImageManipulation", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ImageManipulation(string Filename, string Effect, string Parameters, bool Temp, string SessionID, string Scope) {
            // The six arguments must stay in this order, matching the synchronous signature, or
            // the service receives values under the wrong element names.
            object[] results = this.Invoke("ImageManipulation", new object[] {
                        Filename,
                        Effect,
                        Parameters,
                        Temp,
                        SessionID,
                        Scope});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginImageManipulation(string Filename, string Effect, string Parameters, bool Temp, string SessionID, string Scope, System.AsyncCallback callback, object asyncState) {
            // Same operation name and argument order as ImageManipulation, so the synchronous and
            // asynchronous paths send identical requests.
            return this.BeginInvoke("ImageManipulation", new object[] {
                        Filename,
                        Effect,
                        Parameters,
                        Temp,
                        SessionID,
                        Scope}, callback, asyncState);
        }

        /// <remarks/>
        public string EndImageManipulation(System.IAsyncResult asyncResult) {
            // The string result is read only after the call completes; EndInvoke waits if it is
            // still running.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/GetImageInformation", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ImageStoreNET.Classes.Data.DataObjectFormatInformation GetImageInformation(string Filename, bool Temp, string SessionID) {
            // The service returns a structured object instead of a string, and the serializer
            // builds it from the response XML.
            object[] results = this.Invoke("GetImageInformation", new object[] {
                        Filename,
                        Temp,
                        SessionID});
            // The deserialized element is already of the declared data type, so a direct cast is
            // enough.
            return ((ImageStoreNET.Classes.Data.DataObjectFormatInformation)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetImageInformation(string Filename, bool Temp, string SessionID, System.AsyncCallback callback, object asyncState) {
            // Starts the same request as GetImageInformation; the structured result is available
            // only through EndGetImageInformation.
            return this.BeginInvoke("GetImageInformation", new object[] {
                        Filename,
                        Temp,
                        SessionID}, callback, asyncState);
        }

        /// <remarks/>
        public ImageStoreNET.Classes.Data.DataObjectFormatInformation EndGetImageInformation(System.IAsyncResult asyncResult) {
            // Waits for completion and rethrows any failure of the asynchronous request.
            object[] results = this.EndInvoke(asyncResult);
            return ((ImageStoreNET.Classes.Data.DataObjectFormatInformation)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/CleanUp", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CleanUp(string SessionID) {
            // Unlike the other synchronous methods, CleanUp catches every exception so that a
            // failed clean-up never propagates to the caller.
            try
            {
                object[] results = this.Invoke("CleanUp", new object[] {
                            SessionID});
                // A successful call returns the service's own boolean answer.
                return ((bool)(results[0]));
            }
            catch (Exception ex)
            {
                // The logging call is wrapped separately so that an exception thrown while logging
                // is also swallowed instead of escaping from the catch block.
                try
                {
                    // Records the failure with this proxy's runtime type as context, which helps
                    // locate the failure when the class is used through a derived type.
                    ImageStoreNET.Classes.Handlers.ErrorHandler.Log("Exception invoking CleanUp.", ex, GetType());
                }
                catch { }
            }
            // Reached only after a caught exception, so a false result can mean the service
            // declined or the call failed, and callers cannot tell these apart.
            return false;
        }

        /// <remarks/>
        public System.IAsyncResult BeginCleanUp(string SessionID, System.AsyncCallback callback, object asyncState) {
            // The asynchronous path has no exception handling, so failures of an asynchronous
            // clean-up surface from EndCleanUp.
            return this.BeginInvoke("CleanUp", new object[] {
                        SessionID}, callback, asyncState);
        }

        /// <remarks/>
        public bool EndCleanUp(System.IAsyncResult asyncResult) {
            // Here a fault or transport error is rethrown to the caller, unlike the synchronous
            // CleanUp.
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/CopyToTemp", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CopyToTemp(string Filename, string SessionID, string Scope) {
            // Sends the filename, session and scope in the order the service expects; the string
            // it returns is passed back unchanged.
            object[] results = this.Invoke("CopyToTemp", new object[] {
                        Filename,
                        SessionID,
                        Scope});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginCopyToTemp(string Filename, string SessionID, string Scope, System.AsyncCallback callback, object asyncState) {
            // Same operation name and argument order as CopyToTemp.
            return this.BeginInvoke("CopyToTemp", new object[] {
                        Filename,
                        SessionID,
                        Scope}, callback, asyncState);
        }

        /// <remarks/>
        public string EndCopyToTemp(System.IAsyncResult asyncResult) {
            // Returns the same string the synchronous CopyToTemp would have returned.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/CopyToEditedImageStore", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string CopyToEditedImageStore(string Filename, string SessionID) {
            // This operation sends only the filename and session, with no Temp flag or Scope.
            object[] results = this.Invoke("CopyToEditedImageStore", new object[] {
                        Filename,
                        SessionID});
            return ((string)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginCopyToEditedImageStore(string Filename, string SessionID, System.AsyncCallback callback, object asyncState) {
            // Starts CopyToEditedImageStore asynchronously with the same two arguments.
            return this.BeginInvoke("CopyToEditedImageStore", new object[] {
                        Filename,
                        SessionID}, callback, asyncState);
        }

        /// <remarks/>
        public string EndCopyToEditedImageStore(System.IAsyncResult asyncResult) {
            // Waits for and returns the string result, rethrowing any failure of the call.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.vendor.example/imagestorews/GetImageIPTCData", RequestNamespace="http://www.vendor.example/imagestorews", ResponseNamespace="http://www.vendor.example/imagestorews", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Se.AlteTec.Xml.XMLSerializableDictionaryItem[] GetImageIPTCData(string Filename, bool Temp, string SessionID) {
            // The response is an array of serializable dictionary items that the serializer builds
            // from the response XML.
            object[] results = this.Invoke("GetImageIPTCData", new object[] {
                        Filename,
                        Temp,
                        SessionID});
            // The array is cast as a whole, and each element is already of the item type.
            return ((Se.AlteTec.Xml.XMLSerializableDictionaryItem[])(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginGetImageIPTCData(string Filename, bool Temp, string SessionID, System.AsyncCallback callback, object asyncState) {
            // Starts the same request as GetImageIPTCData; the item array is available only
            // through EndGetImageIPTCData.
            return this.BeginInvoke("GetImageIPTCData", new object[] {
                        Filename,
                        Temp,
                        SessionID}, callback, asyncState);
        }

        /// <remarks/>
        public Se.AlteTec.Xml.XMLSerializableDictionaryItem[] EndGetImageIPTCData(System.IAsyncResult asyncResult) {
            // Completes the asynchronous metadata request and rethrows any error it produced.
            object[] results = this.EndInvoke(asyncResult);
            return ((Se.AlteTec.Xml.XMLSerializableDictionaryItem[])(results[0]));
        }
    }
}
#pragma warning restore 1591
