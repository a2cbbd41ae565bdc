using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.MasterPages {
    public class IVMasterBase : System.Web.UI.MasterPage {

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        private readonly Meridium.StringList _ajaxScriptServices = new Meridium.StringList();
        internal Meridium.StringList AjaxScriptServices {
            get {
                return this._ajaxScriptServices;
            }
        }

        private Nullable<ApplicationModes2> _applicationMode2;
        public ApplicationModes2 ApplicationMode2 {
            get {
                if (!this._applicationMode2.HasValue) {
                    this._applicationMode2 = (ApplicationModes2)Meridium.StringUtil.ToInt(Request["ApplicationMode2"], 0);
                }

                return this._applicationMode2.Value;
            }
        }

        private readonly object _onLoadScriptLockKey = new object();
        private Meridium.StringList _onLoadClientScriptCalls;
        internal Meridium.StringList OnLoadClientScriptCalls {

            get {
                if (this._onLoadClientScriptCalls == null) {
                    lock (this._onLoadScriptLockKey) {
                        if (this._onLoadClientScriptCalls == null) {
                            this._onLoadClientScriptCalls = new Meridium.StringList {
                                "window.IVApplicationMode = "+ (int) ApplicationMode2 +";"
                            };
                        }
                    }
                }

                return this._onLoadClientScriptCalls;
            }
        }

        private readonly RelativeURLList _clientScriptIncludes = new RelativeURLList();
        internal RelativeURLList ClientScriptIncludes {
            get {
                return this._clientScriptIncludes;
            }
        }

    }
}
