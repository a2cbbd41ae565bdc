/*
 * A SOAP web service for chunked uploads. The WebMethod descriptions mark BeginUpload as starting
 * an upload, UploadChunk as handling chunks, FinalizeUpload as returning the new object's id, and
 * CleanUp as clearing the temp directory. Every method first resolves the caller with
 * GetIdentityBySession using the given session id. When no user is found it logs an error and
 * throws an ApplicationException holding the method name and session id. Otherwise it passes the
 * user to UploadUtil or DataFactory. Debug messages are built only when debug logging is enabled.
 */
using System;
using System.Web;
using System.Web.Services;
using log4net;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using Se.AlteTec.Reflection;

namespace ImageStoreNET.WS {
    [WebService(Namespace = "http://www.vendor.example/imagestorews")]
    public class UploadService : System.Web.Services.WebService {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UploadService));

        [WebMethod(Description = "Begins an upload process.")]
        public string BeginUpload(string Filename, string SessionID) {
            if (Log.IsDebugEnabled) {
                Log.Debug(
                    "Filename=" + Filename
                );
            }

            // Without a user for this session, no upload is started and the client receives the
            // exception instead of a result.
            User user = DataFactory.Instance.GetIdentityBySession(SessionID);
            if (user == null) {
                if (Log.IsErrorEnabled) {
                    Log.Error(
                        "GetIdentityBySession for the given session returned null"
                    );
                }
                throw new ApplicationException(ReflectionUtil.GetMethodFullName() + "\nThe user (" + SessionID + ")is not authenticated.");
            }

            if (Log.IsDebugEnabled) {
                Log.Debug("Begin upload for Filename=" + Filename + ", user.Name=" + user.Name);
            }
            // The string UploadUtil returns is passed straight back to the caller.
            string result = UploadUtil.BeginUpload(Filename, user);
            if (Log.IsDebugEnabled) {
                Log.Debug("Begin upload done!");
            }
            return result;
        }

        [WebMethod(Description = "Handles the upload of chunks.")]
        public bool UploadChunk(string UploadID, byte[] DataBuffer, string SessionID) {

            User user = DataFactory.Instance.GetIdentityBySession(SessionID);

            if (user == null) {
                Log.Error("Could not find identity for the given session");
                throw new ApplicationException(ReflectionUtil.GetMethodFullName() + "\nThe user (" + SessionID + ")is not authenticated.");
            }

            if (Log.IsDebugEnabled) {
                // Concatenating the byte array writes its type name, not its contents, so the
                // chunk data stays out of the log.
                Log.Debug("UploadUtil.UploadChunk(" + UploadID + ", " + DataBuffer + ", " + user.Name + ")");
            }
            UploadUtil.UploadChunk(UploadID, DataBuffer, user);
            if (Log.IsDebugEnabled) {
                Log.Debug("Chunk uploaded");
            }
            // True is returned whenever no exception occurred. Failures inside UploadUtil reach
            // the client as exceptions, not as false.
            return true;
        }

        [WebMethod(Description = "Finalizes the upload. Returns the ID of the newly uploaded object.")]
        public int FinalizeUpload(string UploadID, string SessionID) {
            if (Log.IsDebugEnabled) {
                Log.Debug("CleanUp");
            }

            User user = DataFactory.Instance.GetIdentityBySession(SessionID);
            if (user == null) {
                Log.Error("Could not find identity for the given session");
                throw new ApplicationException(ReflectionUtil.GetMethodFullName() + "\nThe user (" + SessionID + ")is not authenticated.");
            }

            if (Log.IsDebugEnabled) {
                Log.Debug("FinalizeUpload(" + UploadID + ", " + user.Name + ")");
            }
            // The id comes straight from UploadUtil.FinalizeUpload for this upload id and user.
            return UploadUtil.FinalizeUpload(UploadID, user);
        }

        [WebMethod(Description = "Cleanup the temp directory.")]
        public bool CleanUp(string SessionID) {
            if (Log.IsDebugEnabled) {
                Log.Debug("CleanUp");
            }

            User user = DataFactory.Instance.GetIdentityBySession(SessionID);
            if (user == null) {
                Log.Error("Could not find identity for the given session");
                throw new ApplicationException(ReflectionUtil.GetMethodFullName() + "\nThe user (" + SessionID + ")is not authenticated.");
            }

            if (Log.IsDebugEnabled) {
                Log.Debug("CleanUpTemp - " + user.Name);
            }
            // The temp cleanup is scoped to the resolved user, and true is returned once it
            // completes without throwing.
            DataFactory.Instance.CleanUpTemp(user);
            if (Log.IsDebugEnabled) {
                Log.Debug("Done!");
            }
            return true;
        }

    }
}
