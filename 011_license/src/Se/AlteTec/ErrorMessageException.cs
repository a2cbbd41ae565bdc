/*
 * Carries a dialog title and a message-box icon alongside an exception's message, so code that
 * catches it can report it with ShowErrorMessage as a Windows Forms message box with a single OK
 * button. Every constructor chains to one of two base forms: one takes an explicit message, the
 * other reuses the inner exception's message. When no icon is given, Error is used.
 */
using System;
using System.Windows.Forms;

namespace Se.AlteTec
{
    public class ErrorMessageException : ApplicationException
    {
        private string _title = null;
        public string Title 
        {
            get { return _title; }
            set { _title = value; }
        }
        private MessageBoxIcon _messageBoxIcon = MessageBoxIcon.Error;
        public MessageBoxIcon MessageBoxIcon 
        {
            get { return _messageBoxIcon; }
            set { _messageBoxIcon = value; }
        }

        public ErrorMessageException(string title, string message, MessageBoxIcon messageBoxIcon, Exception innerException)
            : base(message, innerException)
        {
            _title = title;
            _messageBoxIcon = messageBoxIcon;

        }
        public ErrorMessageException(string title, string message, MessageBoxIcon messageBoxIcon)
            : this(title, message, messageBoxIcon, null)
        { 
        }
        public ErrorMessageException(string title, string message, Exception innerException)
            : this(title, message, MessageBoxIcon.Error, innerException )
        {
        }
        public ErrorMessageException(string title, string message)
            : this(title, message, MessageBoxIcon.Error )
        {
        }
        /// <summary>
        /// innerException must not be null, because its Message is read in the base call to become
        /// this exception's message.
        /// </summary>
        public ErrorMessageException(string title, MessageBoxIcon messageBoxIcon, Exception innerException)
            : base(innerException.Message, innerException)
        {
            _title = title;
            _messageBoxIcon = messageBoxIcon;

        }
        public ErrorMessageException(string title, Exception innerException) 
            : this(title, MessageBoxIcon.Error, innerException) 
        {}
        public DialogResult ShowErrorMessage()
        {
            // Shows the message chosen at construction, captioned by Title.
            return MessageBox.Show(this.Message, Title,  MessageBoxButtons.OK, MessageBoxIcon);
        }

    }
}
