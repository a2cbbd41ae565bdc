/*
 * Fills in missing format information for stored files in batches from an admin page. On each
 * postback, Page_Load asks the data factory for data objects that have no row in
 * IS_FormatInformations. It passes a callback that loads format details from each object's file
 * under the image folder, saves them, and stops after MaxCount rows. GetMissingCount then decides
 * whether another postback is needed (RePostNeeded) or the page redirects to itself, and every
 * request ends by rendering the remaining count. For 25 missing files, three postbacks handle 10,
 * 10 and 5, and the third one redirects.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Classes.Data;
using Se.AlteTec.Data;

namespace ImageStoreNET.Admin
{
	public partial class FormatInfoFix : AdminBaseForm
	{
		/// <summary>
		/// Number of rows handled per postback, which keeps each request short when many files lack
		/// format info.
		/// </summary>
		private const int MaxCount = 10;
		protected PlaceHolder plhMessages;
		protected PlaceHolder plhFormatStatus;
		protected PlaceHolder plhMissingMessage;

		/// <summary>
		/// Set only inside the postback batch. It is true while rows still lack format info after
		/// this batch, and the markup reads it through RePostNeeded.
		/// </summary>
		private bool _rePostNeeded;
		protected bool RePostNeeded
		{
			get { return _rePostNeeded; }
		}

		protected override void OnInit(EventArgs e)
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
			this.Load += new EventHandler(this.Page_Load);
		}


		private void Page_Load(object sender, EventArgs e)
		{
			// Both placeholders are rebuilt on every request, so status and error text from an
			// earlier render is not shown twice.
			plhFormatStatus.Controls.Clear();
			plhMessages.Controls.Clear();

			if (IsPostBack)
			{
				// Hides the initial missing-info message once the batch work has started.
				plhMissingMessage.Visible = false;
				try
				{
          Action<SqlUtil> fillInDatabaseData = null;

					DirectoryInfo ivDir = new DirectoryInfo(DataFactory.Instance.ImageFolder.FullName);

				  try
				  {
				    DataFactory.Instance.PrepareSqlUtil("select DataObject_id, Path from IS_DataObjects where DataObject_id NOT IN( " +
				                                        " select DataObject_id from IS_FormatInformations )", 
                                                fillInDatabaseData = (sqlUtil) =>
                                                {
                                                  int c = 0;
                                                  while (sqlUtil.Read())
                                                  {
                                                    // The stored path is relative to the image folder
                                                    // and is joined to it with a backslash.
                                                    FileInfo fileInfo = new FileInfo(ivDir.FullName + "\\" + sqlUtil.GetString("path"));
                                                    DataObjectFormatInformation formatInfo = DataObjectFormatInformation.Load(fileInfo);
                                                    int dataObjectId = sqlUtil.GetInt("DataObject_id");
                                                    DataFactory.Instance.UpdateFileFormatInfo(dataObjectId, formatInfo);
                                                    c++;
                                                    // Stops after MaxCount rows, and the next postback
                                                    // picks up whatever the query still returns.
                                                    if (c >= MaxCount)
                                                      break;
                                                  }

                                                  // Recounts after the batch. If rows are left, the
                                                  // page keeps reposting; if none are left, it
                                                  // redirects to a fresh GET, which shows the complete
                                                  // status.
                                                  if (GetMissingCount() > 0)
                                                  {
                                                    _rePostNeeded = true;
                                                  }
                                                  else
                                                  {
                                                    _rePostNeeded = false;
                                                    Response.Redirect("FormatInfoFix.aspx", true);
                                                  }
                                                });
				  }
				  catch (Exception ex)
				  {
				    // Errors from the batch are shown on the page instead of failing the request.
				    plhMessages.Controls.Add(new LiteralControl("Error: " + ex.Message));
				  }

				}
				catch (Exception ex)
				{
					plhMessages.Controls.Clear();
					plhMessages.Controls.Add(new LiteralControl("Error: " + ex.Message));
				}
			}

			// The count is taken again after any batch, so the status reflects this request's
			// work.
			int count = GetMissingCount();
			if (count > 0)
			{
				plhFormatStatus.Controls.Add(new LiteralControl("<h3>Format info is missing for " + count + " files in the system</h3>"));
				// A first visit shows the missing message; during postbacks the in-progress
				// warning is shown instead.
				if (!IsPostBack) plhMissingMessage.Visible = true;
				else plhFormatStatus.Controls.Add(new LiteralControl("<b>Work is in progress. Please do not navigate away from this page!"));
			}
			else 
			{
				plhFormatStatus.Controls.Add(new LiteralControl("<h2>Format info is complete for all files in the system</h2>"));
			}
    }
    
    /// <summary>
    /// Returns 0 when the query throws or returns no row, so a failed count reads as nothing
    /// missing.
    /// </summary>
    private static int GetMissingCount()
    {
      Action<SqlDataReader> me = null;
      int count = 0;
      try
      {
        DataFactory.Instance.PrepareSqlDataReader("select count(*) from IS_DataObjects where DataObject_id NOT IN( select DataObject_id from IS_FormatInformations )",
                              me = (reader) =>
                              {
                                if (reader.Read())
                                {
                                  count = reader.GetInt32(0);
                                }
                              });
      } catch {}

      return count;
    }
	}
}
