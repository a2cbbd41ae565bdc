/*
 * Exception type for an IVFileData that cannot be found, with a default message when none is
 * given.
 */
using System;

namespace ImageStoreNET.Developer.Core
{
    public class IVFileNotFoundException : ApplicationException {
        public IVFileNotFoundException() : base("IVFileData object not found") {

        }
        public IVFileNotFoundException(string message) : base(message) {
        }
        public IVFileNotFoundException(string message, System.Exception innerException) : base(message, innerException) {
        }
    }
}
