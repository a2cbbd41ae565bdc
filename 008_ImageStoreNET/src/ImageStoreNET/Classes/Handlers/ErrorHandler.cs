using System;
using log4net;

namespace ImageStoreNET.Classes.Handlers {
    /// <summary>
    /// Logs errors through log4net, under the logger of the type that caught them (or of ErrorHandler).
    /// </summary>
    public static class ErrorHandler {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ErrorHandler));

        /// <summary>
        /// A null type falls back to the ErrorHandler logger, so callers may pass null.
        /// </summary>
        private static ILog GetLogger(Type type) {
            return type != null ? LogManager.GetLogger(type) : _log;
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public static void Log(string message) {
            _log.Error(message);
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        public static void Log(Exception ex) {
            Log(null, ex, null);
        }

        /// <summary>
        /// Logs an exception under the logger of the given type.
        /// </summary>
        public static void Log(Exception ex, Type type) {
            Log(null, ex, type);
        }

        /// <summary>
        /// Logs an exception with a message.
        /// </summary>
        public static void Log(string message, Exception ex) {
            Log(message, ex, null);
        }

        /// <summary>
        /// Logs an exception with a message under the logger of the given type.
        /// </summary>
        public static void Log(string message, Exception ex, Type type) {
            // A null message becomes the exception's own message, or a fixed text when there is no
            // exception either, so log4net always gets a message.
            if (message == null) {
                message = ex != null ? ex.Message : "Unknown error";
            }
            GetLogger(type).Error(message, ex);
        }

        /// <summary>
        /// Logs an exception and throws it on to the caller.
        /// </summary>
        public static void LogAndThrowException(Exception ex) {
            // The exception is logged here before it is thrown again, so callers should not log it
            // a second time.
            Log(ex);
            throw ex;
        }
    }
}
