/*
 * User control for the wizard's intro page. A read-only, borderless rich text box that fills the
 * control shows the greeting. GreetingMessage reads and writes that box's Text directly, so
 * setting it before the page is shown replaces the placeholder text from InitializeComponent.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Se.AlteTec.Installation;

namespace Installation.Controls
{
	/// <summary>
	/// Summary description for IntroControl.
	/// </summary>
	public class IntroControl : System.Windows.Forms.UserControl
	{
		private InformationRichTextBox rtb_greetingMessage;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public string GreetingMessage
		{
			get{ return rtb_greetingMessage.Text; }
			set{ rtb_greetingMessage.Text = value; }
		}

        public IntroControl()
			: this( null )
		{
        }

        public IntroControl( IContainer container )
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			if ( container != null )
			{
				container.Add( this );
			}

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( this.components != null )
				{
					this.components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.rtb_greetingMessage = new InformationRichTextBox();
			this.SuspendLayout();
			// 
			// rtb_greetingMessage
			// 
			this.rtb_greetingMessage.BackColor = System.Drawing.SystemColors.Control;
			this.rtb_greetingMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtb_greetingMessage.Cursor = System.Windows.Forms.Cursors.Default;
			this.rtb_greetingMessage.DefaultFocusControl = null;
			this.rtb_greetingMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtb_greetingMessage.Location = new System.Drawing.Point(0, 0);
			this.rtb_greetingMessage.Name = "rtb_greetingMessage";
			this.rtb_greetingMessage.ReadOnly = true;
			this.rtb_greetingMessage.Size = new System.Drawing.Size(464, 184);
			this.rtb_greetingMessage.TabIndex = 5;
			this.rtb_greetingMessage.Text = "GreetingMessage";
			// 
			// IntroControl
			// 
			this.Controls.Add(this.rtb_greetingMessage);
			this.Name = "IntroControl";
			this.Size = new System.Drawing.Size(464, 184);
			this.ResumeLayout(false);

		}
		#endregion

		public void Activated()
		{
			// Reads InstallationHelper.DefaultControl each time the page is activated rather than
			// at construction, so the box gets whatever value is current at that moment.
			rtb_greetingMessage.DefaultFocusControl = Se.AlteTec.Installation.InstallationHelper.DefaultControl;
		}
	}
}
