/*
 * The base for the edit master pages. It holds the per-page lists that pages and the master fill
 * and that IVEditMaster writes out in OnPreRender: script service URLs, onload script calls and
 * script includes. It also parses the request's "ApplicationMode2" value once into a flags enum.
 */
using System;
using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.MasterPages {
    public class IVMasterBase : System.Web.UI.MasterPage {

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;

        private readonly Se.AlteTec.StringList _ajaxScriptServices = new Se.AlteTec.StringList();
        internal Se.AlteTec.StringList AjaxScriptServices {
            get {
                return this._ajaxScriptServices;
            }
        }

        private Nullable<ApplicationModes2> _applicationMode2;
        public ApplicationModes2 ApplicationMode2 {
            get {
                if (!this._applicationMode2.HasValue) {
                    // Reads the value from any request collection and casts it to the flags enum.
                    // The call passes 0 as the default, and a value of 0 sets no mode flags.
                    this._applicationMode2 = (ApplicationModes2)Se.AlteTec.StringUtil.ToInt(Request["ApplicationMode2"], 0);
                }

                return this._applicationMode2.Value;
            }
        }

        private readonly object _onLoadScriptLockKey = new object();
        private Se.AlteTec.StringList _onLoadClientScriptCalls;
        internal Se.AlteTec.StringList OnLoadClientScriptCalls {

            get {
                if (this._onLoadClientScriptCalls == null) {
                    // Double-checked locking creates the list once. Its first entry publishes the
                    // numeric mode to the client, for example mode 3 gives
                    // "window.IVApplicationMode = 3;".
                    lock (this._onLoadScriptLockKey) {
                        if (this._onLoadClientScriptCalls == null) {
                            this._onLoadClientScriptCalls = new Se.AlteTec.StringList {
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
