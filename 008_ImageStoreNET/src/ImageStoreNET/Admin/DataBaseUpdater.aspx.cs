/*
 * Admin page for maintenance by hand: one button updates the database from the Database folder
 * beside the page, and others run the scheduler jobs directly and write each job's returned text
 * into a result label. A further button edits the stored EPiServer scheduled job entries for the
 * cleanup job.
 */
namespace ImageStoreNET.Admin
{
	using System;
	using System.Web.UI.WebControls;
	using System.Web.UI;

	using ImageStoreNET.Classes.Data;
	using ImageStoreNET.Classes;
	using ImageStoreNET.Scheduler;

	/// <summary>
	/// The database updater page is used to update the database through DataFactory.UpdateDatbase
	/// and to run the scheduled jobs manually.
	/// </summary>
	public class DataBaseUpdater : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button bu_cleanupJob;
		protected System.Web.UI.WebControls.Button bu_conversionJob;
		protected System.Web.UI.WebControls.Button bu_shoppingJob;
		protected System.Web.UI.WebControls.Button bu_archiverNotificationJob;
		protected System.Web.UI.WebControls.Button bu_importJob;
		protected System.Web.UI.WebControls.Button btnScheduleTest;
		protected System.Web.UI.WebControls.Label la_result;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.bu_cleanupJob.Click += new System.EventHandler(this.bu_cleanupJob_Click);
			this.bu_conversionJob.Click += new System.EventHandler(this.bu_conversionJob_Click);
			this.bu_shoppingJob.Click += new System.EventHandler(this.bu_shoppingJob_Click);
			this.bu_archiverNotificationJob.Click += new System.EventHandler(this.bu_archiverNotificationJob_Click);
			this.bu_importJob.Click += new System.EventHandler(this.bu_importJob_Click);
			this.btnScheduleTest.Click += new System.EventHandler(this.btnScheduleTest_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Button1_Click(object sender, System.EventArgs e)
		{

			// MapPath resolves the relative name against this page's folder.
			System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Server.MapPath("Database"));

			DataFactory.Instance.UpdateDatbase(dir);

			la_result.Text = "Update done";
		}

		private void bu_cleanupJob_Click(object sender, System.EventArgs e)
		{
            new CleanupJob();
			la_result.Text = CleanupJob.Execute();
		}

		private void bu_conversionJob_Click(object sender, System.EventArgs e)
		{
			la_result.Text = ConversionJob.Execute();
		}

		private void bu_shoppingJob_Click(object sender, System.EventArgs e)
		{
			la_result.Text = ShoppingJob.Execute();
		}

		private void bu_archiverNotificationJob_Click(object sender, System.EventArgs e)
		{
			la_result.Text = ArchiverNotificationJob.Execute();
		}

		private void bu_importJob_Click(object sender, System.EventArgs e)
		{
			la_result.Text = ImportJob.Execute();
		}

		private void btnScheduleTest_Click(object sender, System.EventArgs e)
		{
			// Every scheduled job registered for the CleanupJob type gets its stored method name
			// set to Execute and saved; other jobs are left alone and the result label is not
			// changed.
			EPiServer.DataAbstraction.ScheduledJobCollection sjc = 
				EPiServer.DataAbstraction.ScheduledJob.List();

			foreach(EPiServer.DataAbstraction.ScheduledJob sj in sjc)
			{
				if(sj.TypeName != null && sj.TypeName.Equals("ImageStoreNET.Scheduler.CleanupJob"))
				{
					sj.MethodName = "Execute";
					sj.Save();
				}
			}
		}
	}
}
