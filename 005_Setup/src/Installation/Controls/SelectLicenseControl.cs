/*
 * A user control where the user picks a license file path, either typed in or chosen with a file
 * dialog. The host can set an explanatory text above the path through LicenseFileMessage.
 * LicenseFile reads the trimmed path. The Browse button opens the dialog at the current path and
 * writes the chosen file back only when the user confirms with OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Installation.Controls {
	public class SelectLicenseControl : System.Windows.Forms.UserControl {
		private System.Windows.Forms.Label lb_licenseFileMessage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tb_licenseFile;
		private System.Windows.Forms.Button bu_browse;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.ComponentModel.Container components = null;

		public string LicenseFileMessage {
			get { return lb_licenseFileMessage.Text; }
			set { lb_licenseFileMessage.Text = value; }
		}

		/// <summary>
		/// Reading returns the text trimmed; setting stores the value unchanged.
		/// </summary>
		public string LicenseFile {
			get { return tb_licenseFile.Text.Trim(); }
			set { tb_licenseFile.Text = value; }
		}

		public SelectLicenseControl() : this(null) { }
		public SelectLicenseControl(IContainer container) {
			if (container != null) {
				container.Add(this);
			}

			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent() {
			this.lb_licenseFileMessage = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tb_licenseFile = new System.Windows.Forms.TextBox();
			this.bu_browse = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// lb_licenseFileMessage
			this.lb_licenseFileMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lb_licenseFileMessage.Location = new Point(8, 8);
			this.lb_licenseFileMessage.Name = "lb_licenseFileMessage";
			this.lb_licenseFileMessage.Size = new Size(368, 48);
			// label1
			this.label1.Location = new Point(8, 66);
			this.label1.Name = "label1";
			this.label1.Size = new Size(80, 16);
			this.label1.Text = "License file:";
			// tb_licenseFile
			this.tb_licenseFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.tb_licenseFile.Location = new Point(96, 64);
			this.tb_licenseFile.Name = "tb_licenseFile";
			this.tb_licenseFile.Size = new Size(200, 20);
			this.tb_licenseFile.TabIndex = 0;
			// bu_browse
			this.bu_browse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.bu_browse.Location = new Point(304, 62);
			this.bu_browse.Name = "bu_browse";
			this.bu_browse.Size = new Size(72, 23);
			this.bu_browse.TabIndex = 1;
			this.bu_browse.Text = "Browse...";
			this.bu_browse.Click += new System.EventHandler(this.bu_browse_Click);
			// openFileDialog1
			this.openFileDialog1.Filter = "License files (*.xml;*.license;*.lic)|*.xml;*.license;*.lic|All files|*.*";
			this.openFileDialog1.Title = "Select license file";
			// SelectLicenseControl
			this.Controls.Add(this.bu_browse);
			this.Controls.Add(this.tb_licenseFile);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lb_licenseFileMessage);
			this.Name = "SelectLicenseControl";
			this.Size = new System.Drawing.Size(384, 184);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public void Activated() {
			tb_licenseFile.Focus();
		}

		private void bu_browse_Click(object sender, System.EventArgs e) {
			// A non-empty path pre-selects that file in the dialog. An empty path leaves the
			// dialog's previous file name in place.
			if (LicenseFile.Length > 0)
				openFileDialog1.FileName = LicenseFile;

			if (DialogResult.OK == openFileDialog1.ShowDialog(this.FindForm())) {
				LicenseFile = openFileDialog1.FileName;
			}
		}
	}
}
