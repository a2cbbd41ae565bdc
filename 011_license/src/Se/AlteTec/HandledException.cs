/*
 * Wraps another exception as its inner exception without passing a message of its own.
 */
using System;
using System.Windows.Forms;

namespace Se.AlteTec
{

    public class HandledException : ApplicationException
    {
        public HandledException(Exception innerException) 
            : base(null, innerException)
        {
        }
    }
}
