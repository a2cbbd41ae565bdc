/*
 * A step-by-step installation wizard form that InstallationHelper drives through its
 * CurrentStepChanged event. Next and Back ask the current step for leave, then call
 * InstallationHelper.SetCurrentStep, and the event handler puts that step's control and texts on
 * the form. When the last step has no NextStep, the form shows a summary built from every step's
 * SummaryText. Finish then runs InstallationHelper.PerformInstallation on a BackgroundWorker. The
 * worker's messages and its completion are queued onto the form's thread with BeginInvoke, where
 * they fill the progress list and the final texts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Se.AlteTec;
using Se.AlteTec.Installation;
using Se.AlteTec.Installation.Event;
using Se.AlteTec.Threading;
using Installation.Configuration;
using Installation.Steps;

namespace Installation
{
	/// <summary>
	/// The installation wizard: shows the steps from IntroStep on, then a summary of what is to be done, then the
	/// progress of the installation.
	/// </summary>
	public class InstallationForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel pn_header;
		private System.Windows.Forms.Label lb_heading;
		private System.Windows.Forms.Label lb_message;
		private System.Windows.Forms.Label lb_message2;
		private System.Windows.Forms.Label lb_line;
		private System.Windows.Forms.Panel pn_host;
		private System.Windows.Forms.Panel pn_buttons;
		private System.Windows.Forms.Button bu_back;
		private System.Windows.Forms.Button bu_next;
		private System.Windows.Forms.Button bu_finish;
		private System.Windows.Forms.Button bu_cancel;
		private InformationRichTextBox rtb_summary;
		private System.Windows.Forms.ListView lv_progress;
		private System.Windows.Forms.ColumnHeader ch_title;
		private System.Windows.Forms.ColumnHeader ch_status;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The step on screen, set only by the step-changed handler. While the summary is shown it
		/// still holds the last step, which is what Back returns to.
		/// </summary>
		private IInstallationWizardStep _step = null;
		/// <summary>
		/// True only between ShowSummary and the next step change. It makes Back re-show _step
		/// instead of moving to its previous step.
		/// </summary>
		private bool _summaryShown = false;
		/// <summary>
		/// Null until Finish starts the installation. Once set, a further Finish click (by then
		/// labelled Close) closes the form instead of installing again.
		/// </summary>
		private BackgroundWorker _worker = null;
		/// <summary>
		/// Set by any Error message from the worker and never cleared, so one failed part marks the
		/// whole run as finished with errors.
		/// </summary>
		private bool _failed = false;

		public InstallationForm()
		{
			InitializeComponent();

			this.Text = ConfigurationFactory.Current.Title;
			InstallationHelper.DefaultControl = bu_next;
			// Subscribed before the first SetCurrentStep so that the handler can see the change to
			// IntroStep and display it.
			InstallationHelper.CurrentStepChanged += new StepChangedEventHandler(InstallationHelper_CurrentStepChanged);
			InstallationHelper.FirstStep = new IntroStep();
			InstallationHelper.SetCurrentStep(InstallationHelper.FirstStep);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The event is reached through the class name InstallationHelper, so without this
				// removal it would keep a reference to a disposed form.
				InstallationHelper.CurrentStepChanged -= new StepChangedEventHandler(InstallationHelper_CurrentStepChanged);
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pn_header = new System.Windows.Forms.Panel();
			this.lb_heading = new System.Windows.Forms.Label();
			this.lb_message = new System.Windows.Forms.Label();
			this.lb_message2 = new System.Windows.Forms.Label();
			this.lb_line = new System.Windows.Forms.Label();
			this.pn_host = new System.Windows.Forms.Panel();
			this.pn_buttons = new System.Windows.Forms.Panel();
			this.bu_back = new System.Windows.Forms.Button();
			this.bu_next = new System.Windows.Forms.Button();
			this.bu_finish = new System.Windows.Forms.Button();
			this.bu_cancel = new System.Windows.Forms.Button();
			this.rtb_summary = new InformationRichTextBox();
			this.lv_progress = new System.Windows.Forms.ListView();
			this.ch_title = new System.Windows.Forms.ColumnHeader();
			this.ch_status = new System.Windows.Forms.ColumnHeader();
			this.pn_header.SuspendLayout();
			this.pn_buttons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pn_header
			// 
			this.pn_header.BackColor = System.Drawing.Color.White;
			this.pn_header.Controls.Add(this.lb_message2);
			this.pn_header.Controls.Add(this.lb_message);
			this.pn_header.Controls.Add(this.lb_heading);
			this.pn_header.Dock = System.Windows.Forms.DockStyle.Top;
			this.pn_header.Name = "pn_header";
			this.pn_header.Size = new System.Drawing.Size(584, 72);
			// 
			// lb_heading
			// 
			this.lb_heading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.lb_heading.Location = new System.Drawing.Point(12, 8);
			this.lb_heading.Name = "lb_heading";
			this.lb_heading.Size = new System.Drawing.Size(560, 20);
			// 
			// lb_message
			// 
			this.lb_message.Location = new System.Drawing.Point(24, 30);
			this.lb_message.Name = "lb_message";
			this.lb_message.Size = new System.Drawing.Size(548, 18);
			// 
			// lb_message2
			// 
			this.lb_message2.Location = new System.Drawing.Point(24, 48);
			this.lb_message2.Name = "lb_message2";
			this.lb_message2.Size = new System.Drawing.Size(548, 18);
			// 
			// lb_line
			// 
			this.lb_line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lb_line.Dock = System.Windows.Forms.DockStyle.Top;
			this.lb_line.Name = "lb_line";
			this.lb_line.Size = new System.Drawing.Size(584, 2);
			// 
			// pn_host
			// 
			this.pn_host.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pn_host.Name = "pn_host";
			this.pn_host.Padding = new System.Windows.Forms.Padding(12);
			// 
			// pn_buttons
			// 
			this.pn_buttons.Controls.Add(this.bu_back);
			this.pn_buttons.Controls.Add(this.bu_next);
			this.pn_buttons.Controls.Add(this.bu_finish);
			this.pn_buttons.Controls.Add(this.bu_cancel);
			this.pn_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pn_buttons.Name = "pn_buttons";
			this.pn_buttons.Size = new System.Drawing.Size(584, 48);
			// 
			// bu_back
			// 
			this.bu_back.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bu_back.Location = new System.Drawing.Point(248, 12);
			this.bu_back.Name = "bu_back";
			this.bu_back.Size = new System.Drawing.Size(80, 24);
			this.bu_back.TabIndex = 1;
			this.bu_back.Text = "< Back";
			this.bu_back.Click += new System.EventHandler(this.bu_back_Click);
			// 
			// bu_next
			// 
			this.bu_next.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bu_next.Location = new System.Drawing.Point(332, 12);
			this.bu_next.Name = "bu_next";
			this.bu_next.Size = new System.Drawing.Size(80, 24);
			this.bu_next.TabIndex = 0;
			this.bu_next.Text = "Next >";
			this.bu_next.Click += new System.EventHandler(this.bu_next_Click);
			// 
			// bu_finish
			// 
			this.bu_finish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bu_finish.Location = new System.Drawing.Point(416, 12);
			this.bu_finish.Name = "bu_finish";
			this.bu_finish.Size = new System.Drawing.Size(80, 24);
			this.bu_finish.TabIndex = 2;
			this.bu_finish.Text = "Finish";
			this.bu_finish.Enabled = false;
			this.bu_finish.Click += new System.EventHandler(this.bu_finish_Click);
			// 
			// bu_cancel
			// 
			this.bu_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bu_cancel.Location = new System.Drawing.Point(500, 12);
			this.bu_cancel.Name = "bu_cancel";
			this.bu_cancel.Size = new System.Drawing.Size(80, 24);
			this.bu_cancel.TabIndex = 3;
			this.bu_cancel.Text = "Cancel";
			this.bu_cancel.Click += new System.EventHandler(this.bu_cancel_Click);
			// 
			// rtb_summary
			// 
			this.rtb_summary.BackColor = System.Drawing.SystemColors.Control;
			this.rtb_summary.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtb_summary.DefaultFocusControl = this.bu_finish;
			this.rtb_summary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtb_summary.Name = "rtb_summary";
			this.rtb_summary.ReadOnly = true;
			// 
			// lv_progress
			// 
			this.lv_progress.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.ch_title, this.ch_status });
			this.lv_progress.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lv_progress.FullRowSelect = true;
			this.lv_progress.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lv_progress.Name = "lv_progress";
			this.lv_progress.View = System.Windows.Forms.View.Details;
			this.ch_title.Text = "Part";
			this.ch_title.Width = 240;
			this.ch_status.Text = "Status";
			this.ch_status.Width = 300;
			// 
			// InstallationForm
			// 
			this.AcceptButton = this.bu_next;
			this.ClientSize = new System.Drawing.Size(584, 400);
			this.Controls.Add(this.pn_host);
			this.Controls.Add(this.lb_line);
			this.Controls.Add(this.pn_header);
			this.Controls.Add(this.pn_buttons);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "InstallationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.pn_header.ResumeLayout(false);
			this.pn_buttons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetTexts(string heading, string message, string message2)
		{
			lb_heading.Text = heading;
			lb_message.Text = message;
			lb_message2.Text = message2;
		}

		private void ShowControl(Control control)
		{
			// Clear removes the previous control without disposing it, so a step's control can be
			// shown again when the user goes back.
			pn_host.Controls.Clear();
			control.Dock = DockStyle.Fill;
			pn_host.Controls.Add(control);
		}

		private void InstallationHelper_CurrentStepChanged(object sender, StepChangedEventArgs e)
		{
			_step = e.Step;
			_summaryShown = false;
			ShowControl(_step.Control);
			SetTexts(_step.Heading, _step.Message, _step.Message2);
			// The first step has no PreviousStep, so Back stays disabled there.
			bu_back.Enabled = _step.PreviousStep != null;
			bu_next.Enabled = true;
			bu_finish.Enabled = false;
			this.AcceptButton = bu_next;
			// Called last, after the step's control is in the host panel and the buttons are set.
			_step.Activated();
		}

		/// <summary>
		/// What each step will do, before the installation starts.
		/// </summary>
		private void ShowSummary()
		{
			// Steps whose SummaryText is null are left out, and each entry ends with a blank line.
			// For example, texts "A" and "B" give "A\n\nB\n\n".
			string summary = "";
			foreach (IInstallationWizardStep step in InstallationHelper.Steps)
			{
				if (step.SummaryText != null)
				{
					summary += step.SummaryText + "\n\n";
				}
			}
			_summaryShown = true;
			rtb_summary.Text = summary;
			ShowControl(rtb_summary);
			SetTexts("Ready to install", ConfigurationFactory.Current.InstallProcedure_ReadyToInstall_TitleRow_2, null);
			bu_back.Enabled = true;
			bu_next.Enabled = false;
			bu_finish.Enabled = true;
			this.AcceptButton = bu_finish;
			bu_finish.Focus();
		}

		private void bu_next_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				// A false return keeps the wizard on this step without a message. The finally
				// block restores the cursor on every path, including the early returns.
				if (!_step.NextStepRequested())
				{
					return;
				}
			}
			catch (ErrorMessageException ex)
			{
				// This exception shows its own message box.
				ex.ShowErrorMessage();
				return;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, _step.Heading, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			// Only after the step accepted: either move on, or, at the last step, show the
			// summary.
			if (_step.NextStep != null)
			{
				InstallationHelper.SetCurrentStep(_step.NextStep);
			}
			else
			{
				ShowSummary();
			}
		}

		private void bu_back_Click(object sender, System.EventArgs e)
		{
			if (_summaryShown)
			{
				// From the summary, Back re-shows the last step without asking it. The change
				// event resets _summaryShown.
				InstallationHelper.SetCurrentStep(_step);
			}
			else if (_step.PreviousStep != null && _step.PreviousStepRequested())
			{
				InstallationHelper.SetCurrentStep(_step.PreviousStep);
			}
		}

		private void bu_finish_Click(object sender, System.EventArgs e)
		{
			if (_worker != null)
			{
				Close();
				return;
			}
			ShowControl(lv_progress);
			SetTexts("Installing", "Please wait while " + ConfigurationFactory.Current.ProductName + " is installed.", null);
			bu_back.Enabled = false;
			bu_finish.Enabled = false;

			_worker = new BackgroundWorker(new BackgroundWorkerMethod(InstallationHelper.PerformInstallation));
			_worker.MessageSent += new BackgroundWorkerMessageEventHandler(worker_MessageSent);
			_worker.Completed += new EventHandler(worker_Completed);
			_worker.Start();
		}

		private void bu_cancel_Click(object sender, System.EventArgs e)
		{
			// While the worker runs, Cancel only requests cancellation and is disabled. The form
			// stays open until Completed. Before Finish or after completion, Cancel closes the
			// form.
			if (_worker != null && _worker.IsBusy)
			{
				_worker.Cancel();
				bu_cancel.Enabled = false;
				return;
			}
			Close();
		}

		private void worker_MessageSent(object sender, BackgroundWorkerMessage message)
		{
			// BeginInvoke queues ShowMessage on the form's UI thread, the only thread where the
			// list view may be changed.
			BeginInvoke(new BackgroundWorkerMessageEventHandler(ShowMessage), new object[] { sender, message });
		}

		private void worker_Completed(object sender, EventArgs e)
		{
			BeginInvoke(new EventHandler(InstallationCompleted), new object[] { sender, e });
		}

		/// <summary>
		/// A part starts with an Information message and ends with an Ok or Error one of the same title.
		/// </summary>
		private void ShowMessage(object sender, BackgroundWorkerMessage message)
		{
			// Example: Error with message "Access denied\nmore" gives "Error: Access denied". An
			// Information message shows "Working..." plus its first line.
			string status = message.MessageType == MessageTypes.Information ? "Working..." : message.MessageType.ToString();
			if (message.Message != null && message.Message.Length > 0)
			{
				status += ": " + message.Message.Split('\n')[0];
			}
			Console.WriteLine(message.Title + ": " + message.MessageType + (message.Message == null ? "" : " " + message.Message));
			if (message.MessageType == MessageTypes.Error)
			{
				_failed = true;
			}

			ListViewItem item = null;
			// An Ok or Error message whose title equals the last row's title updates that row. Any
			// other message, including every Information message, adds a row.
			if (message.MessageType != MessageTypes.Information && lv_progress.Items.Count > 0 &&
				lv_progress.Items[lv_progress.Items.Count - 1].Text == message.Title)
			{
				item = lv_progress.Items[lv_progress.Items.Count - 1];
				item.SubItems[1].Text = status;
			}
			else
			{
				item = lv_progress.Items.Add(message.Title);
				item.SubItems.Add(status);
			}
			// Set on every message, because an updated row may need its colour reset from red.
			item.ForeColor = message.MessageType == MessageTypes.Error ? Color.Red : SystemColors.WindowText;
		}

		private void InstallationCompleted(object sender, EventArgs e)
		{
			// Cancellation is checked first, so a cancelled run is reported as cancelled even if
			// errors occurred.
			string result = _worker.CancellationPending ? "cancelled" : (_failed ? "finished with errors" : "finished");
			Console.WriteLine("Installation " + result);
			SetTexts("Installation " + result, _failed ? "See the parts marked Error." : ConfigurationFactory.Current.ProductName + " has been installed.", null);
			bu_cancel.Enabled = false;
			// From now on _worker is set, so clicking this button closes the form.
			bu_finish.Text = "Close";
			bu_finish.Enabled = true;
			this.AcceptButton = bu_finish;
		}
	}
}
