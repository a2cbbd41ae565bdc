/*
 * Wizard step that creates a new web site from a description, a physical folder and an optional
 * host name. When the wizard asks to advance, NextStepRequested creates the folder if needed and
 * builds a binding on every IP address at port 80 with that host name. It then asks
 * SelectWebSiteControl.WebService to create the site. The resulting server is kept in
 * CreatedServer. Failures are reported by throwing ApplicationException rather than returning
 * false. PerformInstallationStep does nothing, so all the work happens during navigation.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Se.AlteTec.Installation;
using Se.AlteTec.Threading;

namespace Installation.Controls
{
	public class CreateNewWebSiteControl : System.Windows.Forms.UserControl, IInstallationWizardStep
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tb_description;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tb_path;
		private System.Windows.Forms.Button bu_browsePath;
		private System.Windows.Forms.TextBox tb_hostname;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Se.AlteTec.Installation.IInstallationWizardStep _nextStep;
		private Se.AlteTec.Installation.IInstallationWizardStep _previousStep;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		/// <summary>
		/// Holds the result of the last CreateNewSite call; it becomes null when that call returned
		/// null and the step threw.
		/// </summary>
		private Se.AlteTec.DirectoryServices.IIs.IIsWebServer _createdServer;

		public IInstallationWizardStep NextStep
		{
			get{ return _nextStep; }
			set{ _nextStep = value; }
		}
		
		public IInstallationWizardStep PreviousStep
		{
			get{ return _previousStep; }
			set{ _previousStep = value; }
		}
		
		public string Heading
		{
			get{ return "Create a new Website"; }
		}
		
		public string Message
		{
			get{ return "Enter the description and physical path of the new website"; }
		}
		
		public string Message2
		{
			get{ return "Hostname is optional"; }
		}
		
		public string SummaryText
		{
			get{ return null; }
		}
		
		public Control Control
		{
			get{ return this; }
		}

		public Se.AlteTec.DirectoryServices.IIs.IIsWebServer CreatedServer
		{
			get{ return _createdServer; }
			set{ _createdServer = value; }
		}

        public CreateNewWebSiteControl()
			: this( null )
		{
        }


        public CreateNewWebSiteControl( IContainer container )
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
			this.label1 = new System.Windows.Forms.Label();
			this.tb_description = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tb_path = new System.Windows.Forms.TextBox();
			this.bu_browsePath = new System.Windows.Forms.Button();
			this.tb_hostname = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Description";
			// 
			// tb_description
			// 
			this.tb_description.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_description.Location = new System.Drawing.Point(112, 0);
			this.tb_description.Name = "tb_description";
			this.tb_description.Size = new System.Drawing.Size(272, 20);
			this.tb_description.TabIndex = 1;
			this.tb_description.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(112, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "Path";
			// 
			// tb_path
			// 
			this.tb_path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_path.Location = new System.Drawing.Point(112, 24);
			this.tb_path.Name = "tb_path";
			this.tb_path.Size = new System.Drawing.Size(192, 20);
			this.tb_path.TabIndex = 7;
			this.tb_path.Text = "";
			// 
			// bu_browsePath
			// 
			this.bu_browsePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bu_browsePath.Location = new System.Drawing.Point(309, 24);
			this.bu_browsePath.Name = "bu_browsePath";
			this.bu_browsePath.TabIndex = 8;
			this.bu_browsePath.Text = "Browse...";
			this.bu_browsePath.Click += new System.EventHandler(this.bu_browsePath_Click);
			// 
			// tb_hostname
			// 
			this.tb_hostname.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_hostname.Location = new System.Drawing.Point(112, 48);
			this.tb_hostname.Name = "tb_hostname";
			this.tb_hostname.Size = new System.Drawing.Size(272, 20);
			this.tb_hostname.TabIndex = 9;
			this.tb_hostname.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 23);
			this.label3.TabIndex = 10;
			this.label3.Text = "Hostname (optional)";
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.Description = "Select root folder for new website";
			this.folderBrowserDialog1.RootFolder = System.Environment.SpecialFolder.MyComputer;
			// 
			// CreateNewWebSiteControl
			// 
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tb_hostname);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tb_path);
			this.Controls.Add(this.bu_browsePath);
			this.Controls.Add(this.tb_description);
			this.Controls.Add(this.label1);
			this.Name = "CreateNewWebSiteControl";
			this.Size = new System.Drawing.Size(384, 184);
			this.ResumeLayout(false);

		}
		#endregion

		#region IInstallationWizardStep Members

		public bool NextStepRequested()
		{
			string description = tb_description.Text;
			string path = tb_path.Text;
			// Only the host name is trimmed; description and path are passed as typed. An empty
			// host name still produces a binding.
			string hostname = tb_hostname.Text.Trim();

			// An empty path makes this constructor throw ArgumentException, so an empty field
			// fails here before any check below.
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(path);
			if (di == null) throw new System.ApplicationException(string.Format("Illegal path {0}",path));
			if (!di.Exists) Se.AlteTec.IO.IOUtil.CreateDirectoryRecursive(di);
			// DirectoryInfo caches Exists, so Refresh is needed after creating the folder. Without
			// it the next check would still see false and throw.
			di.Refresh();
			if (!di.Exists) throw new System.ApplicationException(string.Format("Directory {0} doesn't exists",di.FullName));

			Se.AlteTec.DirectoryServices.IIs.ServerBinding binding = new Se.AlteTec.DirectoryServices.IIs.ServerBinding(System.Net.IPAddress.Any,80,hostname);

			_createdServer = SelectWebSiteControl.WebService.CreateNewSite( description, binding, di.FullName );

			if( _createdServer == null )
				throw new System.ApplicationException(string.Format("Error creating website {0} in folder {1} with hostname {2}",description,di.FullName,hostname));

			return true;
		}
		
		public bool PreviousStepRequested()
		{
			return true;
		}
		
		#endregion

		#region IInstallationWizardStep Members


        /// <summary>
        /// Clears all three fields every time the step is shown, so coming back to it discards the
        /// earlier input.
        /// </summary>
        public void Activated()
		{
			tb_description.Text = "";
			tb_hostname.Text = "";
			tb_path.Text = "";
			tb_description.Focus();
        }

		public void PerformInstallationStep(InstallationProcedureSteps step, Se.AlteTec.Threading.BackgroundWorker worker)
		{
		}
		#endregion

		/// <summary>
		/// Starts the dialog at the typed path when there is one. The text box changes only when
		/// the user confirms with OK.
		/// </summary>
		private void bu_browsePath_Click(object sender, System.EventArgs e)
		{
			if( tb_path.Text.Length > 0 )
				folderBrowserDialog1.SelectedPath = tb_path.Text;
			
			if( DialogResult.OK == folderBrowserDialog1.ShowDialog(this.FindForm()) )
			{
				tb_path.Text = folderBrowserDialog1.SelectedPath;
			}	
		}
	}
}
