/*
 * A wizard step that loads the local IIS web sites on a background thread, then lets the user pick
 * a site and one of its virtual folders. The loader thread writes _servers and clears
 * th_fillIISCombobox when done, and Activated polls that field before it binds the list to the
 * site combo box. Picking a site fills the folder combo box. Moving on validates the choice,
 * copies it into InstallationHelper and starts two procedure steps. PerformInstallationStep then
 * works from that shared selection to delete old files, copy files, create folders and virtual
 * directories, and merge web configuration.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using Se.AlteTec;
using Se.AlteTec.Collections;
using Se.AlteTec.Data;
using Se.AlteTec.DirectoryServices.IIs;
using Se.AlteTec.Installation;
using Se.AlteTec.Installation.Event;
using Se.AlteTec.IO;
using Se.AlteTec.Threading;
using Installation.Configuration;
using Installation.Steps;
using System.Xml;

namespace Installation.Controls
{
	public class SelectWebSiteControl : System.Windows.Forms.UserControl, IInstallationWizardStep
	{
		#region Properties
		/// <summary>
		/// Lazily created on first use for the local computer and static, so every instance of this
		/// control shares one IIsWebService.
		/// </summary>
		static IIsWebService _webService;
		internal static IIsWebService WebService
		{
			get
			{
				if (_webService == null)
					_webService = new IIsWebService(ServerName);
				return _webService;
			}
		}

		internal static string ServerName
		{
			get
			{
				return (SystemInformation.ComputerName);
			}
		}

		IIsWebServer _selectedWebServer;
		IIsWebFolder _selectedWebFolder;

		public IIsWebServer SelectedWebServer
		{
			get
			{
				return _selectedWebServer;
			}
		}
		public IIsWebFolder SelectedWebFolder
		{
			get
			{
				return _selectedWebFolder;
			}
		}

		public bool IsWebServersLoading
		{
			get
			{
				// PopulateWebServers sets the thread field back to null as its last action, so a
				// non-null field means a load is still running.
				return (th_fillIISCombobox != null);
			}
		}
		#endregion

		/// <summary>
		/// Written by the loader thread and read by Activated on the UI thread; can stay null if
		/// fetching the servers fails.
		/// </summary>
		private IIsWebServer[] _servers;

		System.Windows.Forms.ComboBox EPiServerVirtualComboBox;
		System.Windows.Forms.ComboBox EPiServerURLComboBox;
		System.Windows.Forms.Label Label11;
		System.Windows.Forms.Label Label9;
		System.Windows.Forms.Button bu_createNewSite;
		System.Windows.Forms.GroupBox LoadingInfoGroupBox;
		System.Windows.Forms.Label Label14;
		private System.Windows.Forms.Panel panel1;


		Control currentControl;
		private System.Threading.Thread th_fillIISCombobox = null;

		private SelectDatabaseControl _selectDatabaseStep;
		private SelectLicenseStep _selectLicenseStep;
		private IInstallationWizardStep _previousStep;
		private CreateNewWebSiteControl _createNewSiteStep;

		#region IInstallationWizardStep Members

		public IInstallationWizardStep NextStep
		{
			get
			{
				// A license prompt takes priority over a custom database step, in the same order
				// the constructor uses to create them; with neither configured this step has no
				// next step. The setter ignores any value.
				if (ConfigurationFactory.Current.InstallSettings_PromptForLicenseFile)
					return _selectLicenseStep;
				else if (ConfigurationFactory.Current.InstallSettings_SelectCustomDatabase)
					return _selectDatabaseStep;

				return null;
			}
			set
			{
			}
		}

		public IInstallationWizardStep PreviousStep
		{
			get
			{
				return _previousStep;
			}
			set
			{
				_previousStep = value;
			}
		}

		public string Heading
		{
			get { return (ConfigurationFactory.Current.InstallProcedure_SelectWebServer_TitleRow_1); }
		}

		public string Message
		{
			get { return (ConfigurationFactory.Current.InstallProcedure_SelectWebServer_TitleRow_2); ; }
		}

		public string Message2
		{
			get
			{
				return null;
			}
		}

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		public string SummaryText
		{
			get
			{
				// Assumes ValidateSelectedWebsite has already set both selections; the folder line
				// appears only when a folder other than the site root was picked.
				string retVal = "Selected web server: " + this.SelectedWebServer.ServerComment;

				if (this.SelectedWebFolder != this.SelectedWebServer.RootVirtualDir)
					retVal += "\nSelected web folder: " + this.SelectedWebFolder.Name;

				retVal += "\nInstallation folder: " + this.SelectedWebFolder.PhysicalPath;


				return (retVal);
			}
		}

		#endregion

		#region Main
		public SelectWebSiteControl()
			: this(null)
		{
		}
		public SelectWebSiteControl(System.ComponentModel.IContainer container)
		{
			if (container != null)
				container.Add(this);

			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// Loading starts at construction, so the servers are usually ready by the time
			// Activated runs.
			this.RefreshWebServers();
            bu_createNewSite.Visible = ConfigurationFactory.Current.AllowCreateNewWebSite;


			if (ConfigurationFactory.Current.InstallSettings_PromptForLicenseFile)
				_selectLicenseStep = new SelectLicenseStep();
			else if (ConfigurationFactory.Current.InstallSettings_SelectCustomDatabase)
				_selectDatabaseStep = new SelectDatabaseControl();

			// Links the chosen next step back to this one so the wizard can return here.
			if (this.NextStep != null)
				this.NextStep.PreviousStep = this;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		//Required by the Designer
		private System.ComponentModel.Container components = null;

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.EPiServerVirtualComboBox = new System.Windows.Forms.ComboBox();
            this.EPiServerURLComboBox = new System.Windows.Forms.ComboBox();
            this.Label11 = new System.Windows.Forms.Label();
            this.Label9 = new System.Windows.Forms.Label();
            this.bu_createNewSite = new System.Windows.Forms.Button();
            this.LoadingInfoGroupBox = new System.Windows.Forms.GroupBox();
            this.Label14 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.LoadingInfoGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // EPiServerVirtualComboBox
            // 
            this.EPiServerVirtualComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EPiServerVirtualComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EPiServerVirtualComboBox.Location = new System.Drawing.Point(104, 24);
            this.EPiServerVirtualComboBox.Name = "EPiServerVirtualComboBox";
            this.EPiServerVirtualComboBox.Size = new System.Drawing.Size(264, 21);
            this.EPiServerVirtualComboBox.TabIndex = 9;
            // 
            // EPiServerURLComboBox
            // 
            this.EPiServerURLComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.EPiServerURLComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EPiServerURLComboBox.Location = new System.Drawing.Point(104, 0);
            this.EPiServerURLComboBox.Name = "EPiServerURLComboBox";
            this.EPiServerURLComboBox.Size = new System.Drawing.Size(264, 21);
            this.EPiServerURLComboBox.TabIndex = 8;
            this.EPiServerURLComboBox.SelectedIndexChanged += new System.EventHandler(this.EPiServerURLComboBox_SelectedIndexChanged);
            // 
            // Label11
            // 
            this.Label11.Location = new System.Drawing.Point(8, 26);
            this.Label11.Name = "Label11";
            this.Label11.Size = new System.Drawing.Size(80, 16);
            this.Label11.TabIndex = 10;
            this.Label11.Text = "Virtual Folder:";
            // 
            // Label9
            // 
            this.Label9.Location = new System.Drawing.Point(8, 2);
            this.Label9.Name = "Label9";
            this.Label9.Size = new System.Drawing.Size(80, 16);
            this.Label9.TabIndex = 7;
            this.Label9.Text = "Web Site:";
            // 
            // bu_createNewSite
            // 
            this.bu_createNewSite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bu_createNewSite.Location = new System.Drawing.Point(272, 56);
            this.bu_createNewSite.Name = "bu_createNewSite";
            this.bu_createNewSite.Size = new System.Drawing.Size(96, 23);
            this.bu_createNewSite.TabIndex = 11;
            this.bu_createNewSite.Text = "Create new site";
            this.bu_createNewSite.Click += new System.EventHandler(this.bu_createNewSite_Click);
            // 
            // LoadingInfoGroupBox
            // 
            this.LoadingInfoGroupBox.Controls.Add(this.Label14);
            this.LoadingInfoGroupBox.Location = new System.Drawing.Point(80, 96);
            this.LoadingInfoGroupBox.Name = "LoadingInfoGroupBox";
            this.LoadingInfoGroupBox.Size = new System.Drawing.Size(208, 64);
            this.LoadingInfoGroupBox.TabIndex = 13;
            this.LoadingInfoGroupBox.TabStop = false;
            this.LoadingInfoGroupBox.Visible = false;
            // 
            // Label14
            // 
            this.Label14.Location = new System.Drawing.Point(24, 24);
            this.Label14.Name = "Label14";
            this.Label14.Size = new System.Drawing.Size(160, 24);
            this.Label14.TabIndex = 1;
            this.Label14.Text = "Loading, please wait...";
            this.Label14.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.EPiServerVirtualComboBox);
            this.panel1.Controls.Add(this.EPiServerURLComboBox);
            this.panel1.Controls.Add(this.Label11);
            this.panel1.Controls.Add(this.Label9);
            this.panel1.Controls.Add(this.bu_createNewSite);
            this.panel1.Location = new System.Drawing.Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(368, 80);
            this.panel1.TabIndex = 14;
            this.panel1.Visible = false;
            // 
            // SelectWebSiteControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.LoadingInfoGroupBox);
            this.Name = "SelectWebSiteControl";
            this.Size = new System.Drawing.Size(392, 176);
            this.LoadingInfoGroupBox.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
		#endregion

		#region Privates

		/// <summary>
		/// Hides whichever control was shown before and centers the new one. The loading box is
		/// 208x64 in a 392x176 control, so it goes to left (392-208)/2 = 92 and top (176-64)/2 =
		/// 56.
		/// </summary>
		void CenterAndShowControl(Control c)
		{
			if (currentControl != null)
				currentControl.Visible = false;

			c.Top = (int)((this.Height - c.Height) / 2.0);
			c.Left = (int)((this.Width - c.Width) / 2.0);
			currentControl = c;

			c.Visible = true;
		}

		/// <summary>
		/// Runs on the loader thread. Each installation class may narrow the server list in turn;
		/// if one filter throws, the list from the previous filter is kept. If fetching fails,
		/// _servers keeps whatever value it had before.
		/// </summary>
		void PopulateWebServers()
		{
			try
			{
				_servers = WebService.WebServers;

				foreach (InstallationBaseClass baseInstall in InstallationHelper.InstallationClasses)
				{
					try
					{
						_servers = baseInstall.FilterWebServers(_servers);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			// Must be the final step, because IsWebServersLoading and Activated treat a null field
			// as "loading finished".
			th_fillIISCombobox = null;
		}

		/// <summary>
		/// Lists the root folders of the selected site after each installation class has filtered
		/// them. Unlike server filtering, a throwing folder filter abandons the whole fill and just
		/// clears the combo text.
		/// </summary>
		void FillServerVirtualCombo()
		{
			EPiServerVirtualComboBox.Text = "";

			try
			{
				if (EPiServerURLComboBox.SelectedItem != null && EPiServerURLComboBox.SelectedItem is IIsWebServer)
				{
					IIsWebServer webServer = (IIsWebServer)EPiServerURLComboBox.SelectedItem;
					EPiServerVirtualComboBox.DisplayMember = "Name";

					IIsWebFolder[] webFolders = webServer.RootVirtualDir.WebFolders;
					foreach (InstallationBaseClass baseInstall in InstallationHelper.InstallationClasses)
					{
						webFolders = baseInstall.FilterWebFolders(webFolders);
					}

					ArrayList folderItems = NameObjectItem.CreateArrayList(webFolders, "Name");
					// A blank entry with a null value comes first; ValidateSelectedWebsite treats
					// it as choosing the site root.
					folderItems.Insert(0, new NameObjectItem("", null));
					EPiServerVirtualComboBox.DataSource = folderItems;
				}
			}
			catch
			{
				EPiServerVirtualComboBox.Text = "";
			}
		}
		#endregion


		/// <summary>
		/// Use this method to start refreshing the web servers
		/// </summary>
		public void RefreshWebServers()
		{
			// Prevents a second loader thread from starting while one is still running.
			if (this.IsWebServersLoading)
				return;
			CenterAndShowControl(this.LoadingInfoGroupBox);
			th_fillIISCombobox = new Thread(new ThreadStart(PopulateWebServers));
			th_fillIISCombobox.Start();
		}


		#region IInstallationWizardStep Members

		public void Activated()
		{
			//
			// First test if the web servers have loaded, otherwise wait for it to finish
			//
			while (this.IsWebServersLoading)
			{
				Thread.Sleep(100);
			}

			IIsWebServer selectedServer = EPiServerURLComboBox.SelectedItem as IIsWebServer;
            // A site made in the create-site step is appended to the end of the list and
            // preselected. With 3 servers the new array has length 4 and the new site goes at
            // index 3. Clearing CreatedServer keeps it from being appended again on the next
            // activation.
            if (_createNewSiteStep != null && _createNewSiteStep.CreatedServer != null)
            {
                int length = (_servers == null) ? 0 : _servers.Length;
                IIsWebServer[] newList = new IIsWebServer[length + 1];
                if (_servers != null)
                    Array.Copy(_servers, 0, newList, 0, _servers.Length);
                newList[newList.Length - 1] = _createNewSiteStep.CreatedServer;
                _servers = newList;
                selectedServer = _createNewSiteStep.CreatedServer;
                _createNewSiteStep.CreatedServer = null;
            }

			// The warning appears only when creating a new site is not allowed, because otherwise
			// the user can still create one.
			if (ConfigurationFactory.Current.AllowCreateNewWebSite == false)
			{
				if (_servers == null || _servers.Length == 0)
				{
					MessageBox.Show("No suitable WebServers where found on the system. Please check documentation for minimum requirements.", "No suitable webservers found");
				}
			}

			EPiServerURLComboBox.DisplayMember = "ServerComment";
			try
			{
				EPiServerURLComboBox.DataSource = _servers;
			}
			catch
			{
				//We will end up here if the system has added a new web server while
				//the setup was running, so just refetch the websites,...
				CenterAndShowControl(this.LoadingInfoGroupBox);
				// The retry runs the loader synchronously on the UI thread, not on a new thread.
				PopulateWebServers();
				EPiServerURLComboBox.DataSource = _servers;
			}

			// Restores the site that was selected before rebinding, or selects the newly created
			// site.
			EPiServerURLComboBox.SelectedItem = selectedServer;

			CenterAndShowControl(this.panel1);
			EPiServerURLComboBox.Focus();

		}

		/// <summary>
		/// Throws ErrorMessageException to stop the wizard. The selected folder defaults to the
		/// site root unless a real folder was picked. Each installation class then validates the
		/// pair, and any failure is wrapped. Finally, the folder's physical path must exist on
		/// disk.
		/// </summary>
		public void ValidateSelectedWebsite()
		{
			if (EPiServerURLComboBox.SelectedItem == null ||
				!(EPiServerURLComboBox.SelectedItem is IIsWebServer))
			{
				throw new ErrorMessageException("Select web site", "You must select a web site.", MessageBoxIcon.Information);
			}

			_selectedWebServer = (IIsWebServer)EPiServerURLComboBox.SelectedItem;
			_selectedWebFolder = this.SelectedWebServer.RootVirtualDir;

			NameObjectItem selectedWebFolder = (NameObjectItem)EPiServerVirtualComboBox.SelectedItem;
			if (selectedWebFolder != null &&
				selectedWebFolder.Value is IIsWebFolder)
			{
				_selectedWebFolder = (IIsWebFolder)selectedWebFolder.Value;
			}
			try
			{
				foreach (InstallationBaseClass baseInstall in InstallationHelper.InstallationClasses)
				{
					baseInstall.ValidateSelectedWebServer(this.SelectedWebServer, this.SelectedWebFolder);
				}
			}
			catch (Exception ex)
			{
				throw new ErrorMessageException("Incompatiable WebServer", ex);
			}
			//
			if (!Directory.Exists(SelectedWebFolder.PhysicalPath))
			{
				throw new ErrorMessageException("Virtual path nonexistent", "The virtual path " + SelectedWebFolder.PhysicalPath + " does not exists.", MessageBoxIcon.Information);
			}
		}

		public bool NextStepRequested()
		{
			this.ValidateSelectedWebsite();
			// The selection is published before the procedure steps run, because
			// PerformInstallationStep reads the site and folder from InstallationHelper, not from
			// this control.
			InstallationHelper.SelectedWebFolder = this.SelectedWebFolder;
			InstallationHelper.SelectedWebServer = this.SelectedWebServer;

			InstallationHelper.PerformInstallationProcedureSteps(InstallationProcedureSteps.Installation_CreateToolsFolder);
			InstallationHelper.PerformInstallationProcedureSteps(InstallationProcedureSteps.Installation_ConfigureCommon);

			return true;
		}

		public bool PreviousStepRequested()
		{
			return true;
		}
		#endregion

		#region IInstallationWizardStep Members

		/// <summary>
		/// Each handled step sends an Information message and then reuses that same message object
		/// to report Ok or Error. Step values not listed here do nothing.
		/// </summary>
		public void PerformInstallationStep(InstallationProcedureSteps step, Se.AlteTec.Threading.BackgroundWorker worker)
		{
			BackgroundWorkerMessage msg;
			switch (step)
			{
				case InstallationProcedureSteps.Backup_DeleteExpiredFiles:
				{
					if (ConfigurationFactory.Current.DeleteItems != null && ConfigurationFactory.Current.DeleteItems.Length > 0)
					{
						msg = new BackgroundWorkerMessage();
						msg.Title = "Delete outdated files";
						msg.MessageType = MessageTypes.Information;
						msg.Success = true;
						worker.SendMessage(msg);

						// Each path is expanded and has its attributes reset to Normal so
						// read-only files can be deleted. A failure is reported but the loop
						// continues, and the closing Ok message keeps Success false after any
						// failure.
						foreach (string subDir in ConfigurationFactory.Current.DeleteItems)
						{
							string s = subDir;
							if (s != null)
							{
								try
								{
									s = InstallationHelper.ExpandVariables(s);
									FileInfo fileInfo = new FileInfo(s);
									if (fileInfo.Exists)
									{
										fileInfo.Attributes = FileAttributes.Normal;
										fileInfo.Delete();
									}
								}
								catch (Exception ex2)
								{
									msg.MessageType = MessageTypes.Error;
									msg.Message = "Error deleting file " + s + ".\n" + ex2.Message + "\n\n" + ex2.StackTrace;
									msg.Success = false;
									worker.SendMessage(msg);
								}
							}
						}

						msg.MessageType = MessageTypes.Ok;
						worker.SendMessage(msg);

					}

					// Cancellation is checked only between deleting and copying.
					if (worker.CancellationPending)
						return;

					msg = new BackgroundWorkerMessage();
					msg.Title = "Copy files";
					msg.Success = true;
					msg.MessageType = MessageTypes.Information;
					worker.SendMessage(msg);
					try
					{
						System.Collections.Generic.List<string> failedToCopyFiles = new System.Collections.Generic.List<string>();

						//Copy files in file\www folder
						string WFolder = Application.StartupPath + "/Files/www";
						// Copies the Files/www folder next to the executable into the selected
						// folder's physical path. Files that fail are collected; two failures, for
						// example, become one exception reading "2 files failed to copy:" followed
						// by each path on its own line.
						IOUtil.CopyDirectory(WFolder, InstallationHelper.SelectedWebFolder.PhysicalPath, true, true, failedToCopyFiles);

						if (failedToCopyFiles.Count > 0)
						{
							string failedToCopyMsg = failedToCopyFiles.Count + " files failed to copy:";
							for (int i = 0; i < failedToCopyFiles.Count; i++)
							{
								failedToCopyMsg += Environment.NewLine + failedToCopyFiles[i];
							}
							throw new Exception(failedToCopyMsg);
						}
						msg.MessageType = MessageTypes.Ok;
						worker.SendMessage(msg);
					}
					catch (Exception ex)
					{
						msg.MessageType = MessageTypes.Error;
						msg.Success = false;
						msg.Message = "Error(2): " + ex.Message + "\n\n" + ex.StackTrace; ;
						worker.SendMessage(msg);
					}
					break;
				}

				case InstallationProcedureSteps.Backup_CreateDirectories:
				{
					// With no folders configured no message is sent at all.
					if (ConfigurationFactory.Current.Folders == null ||
						ConfigurationFactory.Current.Folders.Length <= 0)
						break;   //Quit


					msg = new BackgroundWorkerMessage();
					msg.Success = true;
					msg.Title = "Creating folders";
					msg.MessageType = MessageTypes.Information;
					worker.SendMessage(msg);

					//CreateDir
					try
					{
						// The first folder that fails stops the remaining ones, and this case does
						// not set Success to false.
						foreach (string subDir in ConfigurationFactory.Current.Folders)
						{
							string dirName = InstallationHelper.ExpandVariables(subDir);
							System.IO.Directory.CreateDirectory(dirName);
							SetRightsForFolder(dirName);
						}
						msg.MessageType = MessageTypes.Ok;
						worker.SendMessage(msg);
					}
					catch (Exception ex)
					{
						msg.MessageType = MessageTypes.Error;
						msg.Message = "Error(3): " + ex.Message + "\n\n" + ex.StackTrace;
						worker.SendMessage(msg);
					}
					break;
				}

				case InstallationProcedureSteps.Backup_CreateVirtualDirecories:
				{
					if (ConfigurationFactory.Current.VirtualDirectories.Count <= 0)
						break;   //Quit

					msg = new BackgroundWorkerMessage();
					msg.Title = "Create virtual directories";
					msg.Success = true;
					msg.MessageType = MessageTypes.Information;
					worker.SendMessage(msg);
					try
					{
						foreach (VirtualDirectorySettings vd in ConfigurationFactory.Current.VirtualDirectories)
						{

							// An existing web folder is replaced only when Overwrite is set. The
							// expanded Value becomes the physical directory, and its configured
							// subfolders are created beneath it before the IIS folder is made.
							if (vd.Overwrite || !InstallationHelper.SelectedWebServer.WebFolderExists(vd.Name))
							{
								string dirName = InstallationHelper.ExpandVariables(vd.Value);
								System.IO.Directory.CreateDirectory(dirName);
								SetRightsForFolder(dirName);

								if (vd.SubFolders != null)
								{
									foreach (string subFolders in vd.SubFolders)
									{
										System.IO.Directory.CreateDirectory(dirName + "/" + subFolders);
										SetRightsForFolder(dirName + "/" + subFolders);
									}
								}

								IIsWebFolder webFolder = InstallationHelper.SelectedWebServer.CreateWebFolder(vd.Name, dirName);
								if (vd.IsApplication)
								{
									// The application is registered under the same name as the
									// virtual directory.
									webFolder.CreateApplication(ApplicationRunningMode.ApplicationRunningAtIWAMUserAppPool, vd.Name);
								}
							}
						}
						msg.MessageType = MessageTypes.Ok;
						worker.SendMessage(msg);
					}
					catch (Exception ex)
					{
						// The error title names the target site: its host name or a placeholder,
						// the server name, the site id, the port and the selected folder's virtual
						// path.
						string foo = "<No hostname set>";

						if (InstallationHelper.SelectedWebServer.DefaultHostname != null)
							foo = InstallationHelper.SelectedWebServer.DefaultHostname;

						msg.MessageType = MessageTypes.Error;
						msg.Title = "Create virtual directories on " + foo + "(" + InstallationHelper.SelectedWebServer.IIsWebService.ServerName + "(" + InstallationHelper.SelectedWebServer.Id + "):" + InstallationHelper.SelectedWebServer.DefaultPort + InstallationHelper.SelectedWebFolder.VirtualPath + ")";
						msg.Message = "Error(4): " + ex.Message + "\n\n" + ex.StackTrace;
						msg.Success = false;
						worker.SendMessage(msg);
					}
					break;
				}


				case InstallationProcedureSteps.Configuration_ConfigureIIS:
				{
					msg = new BackgroundWorkerMessage();
					msg.Success = true;
					msg.Title = "Configure " + ConfigurationFactory.Current.ProductName;
					msg.MessageType = MessageTypes.Information;
					worker.SendMessage(msg);

					try
					{
						// This break inside the try leaves the case without sending Ok, so the
						// Information message stays the last one reported.
						if (worker.CancellationPending)
							break;

						XmlElement webConfig = ConfigurationFactory.Current.WebConfig;
						if (webConfig != null)
						{
							// Variables are expanded in the element's XML text and written back
							// into the same configuration element before it is merged.
							string copy = webConfig.InnerXml;
							copy = InstallationHelper.ExpandVariables(copy);
							webConfig.InnerXml = copy;
							InstallationHelper.WebConfigurationUtil.MergeXmlData(webConfig);
						}

						msg.MessageType = MessageTypes.Ok;
						msg.Message = null;
						msg.Success = true;
						worker.SendMessage(msg);
					}
					catch (Exception ex)
					{
						msg.MessageType = MessageTypes.Error;
						msg.Message = "Error(5): " + ex.Message + "\n\n" + ex.StackTrace;
						msg.Success = false;
						worker.SendMessage(msg);
					}
					break;
				}
			}
		}

		private void SetRightsForFolder(string FolderName)
		{
			// Passes the account name "EveryOne" and the folder path to the helper, which adds all
			// rights for that account.
			Microsoft.Win32.Security.SecurityUtil.AddAllRightsForSidToFolder("EveryOne", FolderName);
		}


		#endregion
		private void EPiServerURLComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Shows a wait cursor while the folder list loads; the finally block restores the
				// cursor even if filling throws.
				this.Cursor = Cursors.WaitCursor;
				FillServerVirtualCombo();
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void bu_createNewSite_Click(object sender, System.EventArgs e)
		{
			// A fresh create-site step is made on each click. Both its links point back here, so
			// the wizard returns and Activated can pick up the created server.
			_createNewSiteStep = new CreateNewWebSiteControl();
			_createNewSiteStep.NextStep = this;
			_createNewSiteStep.PreviousStep = this;
			Se.AlteTec.Installation.InstallationHelper.SetCurrentStep(_createNewSiteStep);
		}
	}
}
