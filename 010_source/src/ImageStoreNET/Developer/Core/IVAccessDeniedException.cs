using System;
using System.Web;

namespace ImageStoreNET.Developer.Core
{

	/// <summary>
    /// Exception class for errors in ImageVault
	/// </summary>
	public class IVAccessDeniedException : ApplicationException
	{
        /// <summary>
        /// Standard constructor
        /// </summary>
        public IVAccessDeniedException() : base("Access denied")
        {

		}

        /// <summary>
        /// Constructor with error message
        /// </summary>
        /// <param name="message">Description why the error occured</param>
        public IVAccessDeniedException(string message)
            : base(message)
        {
		}

        /// <summary>
        /// Constructor with error message and inner exception
        /// </summary>
        /// <param name="message">Description why the error occured</param>
        /// <param name="innerException">Exception that ocurred in child control</param>
        public IVAccessDeniedException(string message, Exception innerException)
            : base(message, innerException)
        {
		}


	}
}
