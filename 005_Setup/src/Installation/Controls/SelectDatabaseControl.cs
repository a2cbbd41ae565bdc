/*
 * A wizard step that collects a SQL Server name, a database name and optional SQL credentials. It
 * turns them into a connection string through ConnectionString. NextStepRequested lets the wizard
 * move on only after required fields are filled and a test connection opens. Later,
 * PerformInstallationStep acts only on the database-script step. It runs the site's *.sql scripts
 * against that connection and writes ConnectionStrings.config beside them. Progress and failures
 * go back through BackgroundWorker messages instead of exceptions.
 */
using System;
using System.Drawing;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Se.AlteTec;
using Se.AlteTec.Data;
using Se.AlteTec.Installation;
using Se.AlteTec.Threading;
using Installation.Configuration;

namespace Installation.Controls
{
	/// <summary>
	/// The SQL Server and its database to install into. The installation runs the installation script of the site
	/// (App_Data/ImageVault) in the database and stores the connection string where the site's web.config reads it
	/// (App_Data/ConnectionStrings.config). The step is shown when WebConfigKey_CustomDatabaseConnectionString is set.
	/// </summary>
	public class SelectDatabaseControl : System.Windows.Forms.UserControl, IInstallationWizardStep
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tb_server;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tb_database;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tb_userName;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tb_password;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// These are set from outside; the control only stores the neighbouring steps.
		/// </summary>
		private IInstallationWizardStep _nextStep;
		private IInstallationWizardStep _previousStep;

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
			get{ return "Select database"; }
		}
		
		public string Message
		{
			get{ return ConfigurationFactory.Current.InstallProcedure_EnterSQLServer_TitleRow_2; }
		}
		
		public string Message2
		{
			get{ return "Leave the user name empty to log on with Windows authentication."; }
		}
		
		public string SummaryText
		{
			get{ return "SQL Server: " + tb_server.Text.Trim() + "\nDatabase: " + tb_database.Text.Trim(); }
		}
		
		public Control Control
		{
			get{ return this; }
		}

		public string ConnectionString
		{
			get
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
				builder.DataSource = tb_server.Text.Trim();
				builder.InitialCatalog = tb_database.Text.Trim();
				// An empty or blank user name selects Windows authentication, and the password box
				// is then ignored. The user name is trimmed but the password is used as typed.
				if (tb_userName.Text.Trim().Length == 0)
				{
					builder.IntegratedSecurity = true;
				}
				else
				{
					builder.UserID = tb_userName.Text.Trim();
					builder.Password = tb_password.Text;
				}
				return builder.ConnectionString;
			}
		}

		public SelectDatabaseControl()
			: this( null )
		{
		}

		public SelectDatabaseControl( System.ComponentModel.IContainer container )
		{
			if ( container != null )
			{
				container.Add( this );
			}

			InitializeComponent();
			// This must follow InitializeComponent, because tb_database does not exist before it.
			// The default name comes from the installer configuration.
			tb_database.Text = ConfigurationFactory.Current.InstallProcedure_EnterSQLServer_DefaultDatabaseName;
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
			this.tb_server = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tb_database = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.tb_userName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tb_password = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.Text = "SQL Server";
			// 
			// tb_server
			// 
			this.tb_server.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_server.Location = new System.Drawing.Point(112, 8);
			this.tb_server.Name = "tb_server";
			this.tb_server.Size = new System.Drawing.Size(264, 20);
			this.tb_server.TabIndex = 0;
			this.tb_server.Text = "localhost";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.Text = "Database";
			// 
			// tb_database
			// 
			this.tb_database.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_database.Location = new System.Drawing.Point(112, 40);
			this.tb_database.Name = "tb_database";
			this.tb_database.Size = new System.Drawing.Size(264, 20);
			this.tb_database.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 74);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.Text = "User name";
			// 
			// tb_userName
			// 
			this.tb_userName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_userName.Location = new System.Drawing.Point(112, 72);
			this.tb_userName.Name = "tb_userName";
			this.tb_userName.Size = new System.Drawing.Size(264, 20);
			this.tb_userName.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 106);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(96, 16);
			this.label4.Text = "Password";
			// 
			// tb_password
			// 
			this.tb_password.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_password.Location = new System.Drawing.Point(112, 104);
			this.tb_password.Name = "tb_password";
			this.tb_password.PasswordChar = '*';
			this.tb_password.Size = new System.Drawing.Size(264, 20);
			this.tb_password.TabIndex = 3;
			// 
			// SelectDatabaseControl
			// 
			this.Controls.Add(this.tb_password);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.tb_userName);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tb_database);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tb_server);
			this.Controls.Add(this.label1);
			this.Name = "SelectDatabaseControl";
			this.Size = new System.Drawing.Size(384, 184);
			this.ResumeLayout(false);

		}
		#endregion

		#region IInstallationWizardStep Members

		public bool NextStepRequested()
		{
			if (tb_server.Text.Trim().Length == 0)
				throw new ErrorMessageException("Select database", "You must enter the SQL Server.", MessageBoxIcon.Information);
			if (tb_database.Text.Trim().Length == 0)
				throw new ErrorMessageException("Select database", "You must enter the database.", MessageBoxIcon.Information);

			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
			// The test connection gives up after 10 seconds, so a wrong server name fails the step
			// quickly.
			builder.ConnectTimeout = 10;
			SqlConnection connection = new SqlConnection(builder.ConnectionString);
			try
			{
				connection.Open();
			}
			catch (Exception ex)
			{
				// Any connection failure becomes an ErrorMessageException. It names the database
				// and server and carries the driver's message. The finally block closes the
				// connection whether the open succeeded or not.
				throw new ErrorMessageException("Select database", "Could not connect to the database " + tb_database.Text.Trim() + " on " + tb_server.Text.Trim() + ".\n" + ex.Message, MessageBoxIcon.Information, ex);
			}
			finally
			{
				connection.Close();
			}
			return true;
		}
		
		public bool PreviousStepRequested()
		{
			return true;
		}
		
		public void Activated()
		{
			tb_server.Focus();
		}

		public void PerformInstallationStep(InstallationProcedureSteps step, BackgroundWorker worker)
		{
			// Every other installation step is ignored by this control.
			if (step != InstallationProcedureSteps.Database_RunInstallationScript)
				return;

			BackgroundWorkerMessage msg = new BackgroundWorkerMessage();
			msg.Title = "Install database " + tb_database.Text.Trim();
			msg.MessageType = MessageTypes.Information;
			worker.SendMessage(msg);
			try
			{
				DirectoryInfo scripts = new DirectoryInfo(Path.Combine(InstallationHelper.SelectedWebFolder.PhysicalPath, Path.Combine("App_Data", "ImageVault")));
				// A missing folder and a folder with no *.sql file anywhere below it both stop the
				// step with the same error.
				if (!scripts.Exists || scripts.GetFiles("*.sql", SearchOption.AllDirectories).Length == 0)
					throw new ApplicationException("The web site has no installation script (*.sql) in " + scripts.FullName);
				if (!SqlUtil.RunInstallationScript(new SqlConnection(ConnectionString), scripts))
					throw new ApplicationException("The installation script in " + scripts.FullName + " failed");

				// The site's web.config reads its connection strings from App_Data/ConnectionStrings.config; the ImageVault
				// section names the connection string ImageVault, and the EPiServer host's database is the same one here.
				XmlDocument doc = new XmlDocument();
				XmlElement data = doc.CreateElement("connectionStrings");
				foreach (string name in new string[] { "ImageVault", "EPiServerDB" })
				{
					XmlElement connection = doc.CreateElement("add");
					connection.SetAttribute("name", name);
					connection.SetAttribute("connectionString", ConnectionString);
					connection.SetAttribute("providerName", "System.Data.SqlClient");
					data.AppendChild(connection);
				}
				doc.AppendChild(data);
				// The file goes into App_Data, the parent of the scripts folder, and replaces any
				// existing ConnectionStrings.config. Both entries carry the same connection
				// string.
				doc.Save(Path.Combine(scripts.Parent.FullName, "ConnectionStrings.config"));

				msg.MessageType = MessageTypes.Ok;
				worker.SendMessage(msg);
			}
			catch (Exception ex)
			{
				// The exception is not rethrown. The failure reaches the wizard only through this
				// message with Success set to false.
				msg.MessageType = MessageTypes.Error;
				msg.Message = ex.Message + "\n\n" + ex.StackTrace;
				msg.Success = false;
				worker.SendMessage(msg);
			}
		}
		#endregion
	}
}
