/*
 * Turns a comma-separated list of debug option names into one combined InternalIVDebugOptions flag
 * value carried by an exception. The constructor splits the string, hands each token to
 * ParseDebugOption and ORs the results together. The Options property exposes the outcome.
 */
using System;

namespace ImageStoreNET.Classes.Handlers {
    /// <summary>
    /// Class representing an InternalIVDebug exception.
    /// </summary>
    public class InternalIVDebugException : Exception {
        /// <summary>
        /// Options sent with the exception.
        /// </summary>
        public InternalIVDebugOptions Options {
            get { return _options; }
        }
        /// <summary>
        /// Remains Invalid when the constructor receives a null string.
        /// </summary>
        private InternalIVDebugOptions _options = InternalIVDebugOptions.Invalid;

        /// <summary>
        /// Initializes the <see cref="InternalIVDebugException"/> class.
        /// </summary>
        /// <param name="options">Options sent with the request</param>
        public InternalIVDebugException(string options)
            : base(null) {
            // A null string skips parsing entirely, and base(null) passes no message.
            if (options != null) {
                string[] split = options.Split(new char[] { ',' });
                if (split != null && split.Length > 0) {
                    int option = 0;
                    for (int i = 0; i < split.Length; i++) {
                        // Tokens are not trimmed, so in "wsurl, imagepath" the second token is "
                        // imagepath", which matches no case and parses as Nothing.
                        InternalIVDebugOptions io = ParseDebugOption(split[i]);
                        if (io != InternalIVDebugOptions.Invalid) {
                            // For example, "WSURL,ImagePath" yields WSURL | ImagePath, because
                            // matching ignores case.
                            option |= (int)io;
                        }
                    }
                    _options = (InternalIVDebugOptions)option;
                }
            }
        }

        /// <summary>
        /// Parses the option given.
        /// </summary>
        private InternalIVDebugOptions ParseDebugOption(string option) {
            if (option != null) {
                // ToLower makes option names case-insensitive, and each case returns its single
                // flag.
                switch (option.ToLower()) {
                    case "conversionformats": return InternalIVDebugOptions.ConversionFormats;
                    case "wsurl": return InternalIVDebugOptions.WSURL;
                    case "imagepath": return InternalIVDebugOptions.ImagePath;
                    case "shoppingpath": return InternalIVDebugOptions.ShoppingPath;
                    case "admingroups": return InternalIVDebugOptions.AdminGroups;
                    case "editorgroups": return InternalIVDebugOptions.EditorGroups;
                    case "ivversion": return InternalIVDebugOptions.IVVersion;
                    case "itemcounts": return InternalIVDebugOptions.ItemCounts;
                    case "diskinfo": return InternalIVDebugOptions.DiskInfo;
                    case "websettings": return InternalIVDebugOptions.WebSettings;
                    case "osversion": return InternalIVDebugOptions.OSVersion;
                    case "processowner": return InternalIVDebugOptions.ProcessOwner;
                    case "qtversion": return InternalIVDebugOptions.QTVersion;
                    case "igversion": return InternalIVDebugOptions.IGVersion;
                    case "epiversion": return InternalIVDebugOptions.EPiVersion;
                }
            }
            // Null or unrecognised names map to Nothing, which the constructor ORs in like any
            // other result.
            return InternalIVDebugOptions.Nothing;
        }
    }
}
