using System;
using System.Windows.Forms;

namespace Se.AlteTec.Installation
{
	/// <summary>
	/// A rich text box that only shows information: it passes the focus on to DefaultFocusControl (e.g. the Next button).
	/// </summary>
	public class InformationRichTextBox : RichTextBox
	{
		private Control _defaultFocusControl = null;

		public Control DefaultFocusControl
		{
			get { return _defaultFocusControl; }
			set { _defaultFocusControl = value; }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (_defaultFocusControl != null && _defaultFocusControl.CanFocus)
			{
				_defaultFocusControl.Focus();
			}
		}
	}
}
