using System;

namespace ImageStoreNET.Developer.Core
{
    /// <summary>
    /// Name: IVFileNotFoundException
    /// Type: Class
    /// Function: The ImageVault custom exception class.
    /// Contains the same Constructors as the Exception 
    /// base class, except for a default message.
    /// </summary>
    public class IVFileNotFoundException : ApplicationException
    {
        /// <summary>
        ///IVFileNotFoundException constructor
        /// </summary>
        public IVFileNotFoundException()
            : base("IVFileData object not found")
        {

        }

        /// <summary>
        ///IVFileNotFoundException constructor
        /// </summary>
        /// <param name="message">The error message to be displayed</param>
        public IVFileNotFoundException(string message)
            : base(message)
        {

        }


        /// <summary>
        ///IVFileNotFoundException constructor
        /// </summary>
        /// <param name="message">The error message to be displayed</param>
        /// <param name="innerException">An Exception</param>
        public IVFileNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
