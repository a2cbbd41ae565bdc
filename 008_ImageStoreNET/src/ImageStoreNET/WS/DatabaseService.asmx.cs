/*
 * Exposes two SOAP web methods. GetImagePaths first maps a session ID to a user through the
 * DataFactory singleton, then returns the stored filename of the requested data object.
 * GetUniqueString returns a new GUID string. The constructor builds a component container that
 * Dispose releases.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data.SqlClient;
using System.IO.Compression;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.CMS.Data;

namespace ImageStoreNET.WS
{
	[WebService(Namespace = "http://imagestore.example/imagestorews")]
	public class DatabaseService : System.Web.Services.WebService
	{
		/// <summary>
		/// InitializeComponent must run here so that Components exists for Dispose to release.
		/// </summary>
		public DatabaseService ()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}
		#region Component Designer generated code

		//Required by the Web Services Designer 
		private IContainer Components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// When disposing is false, the container is not touched.
			if (disposing && Components != null)
			{
				Components.Dispose();
			}
			base.Dispose(disposing);		
		}
		
		#endregion

		#region helper methods

		private void InitializeComponent ()
		{
			this.Components = new System.ComponentModel.Container();
		}

		#endregion

		#region web methods

		[WebMethod(Description = "Get the paths to the images from the database.")]
		public string GetImagePaths (int ImageID, string SessionID)
		{
			string file_path = null;
            // A null result means the session has no user, and the request is rejected.
            User identity = DataFactory.Instance.GetIdentityBySession(SessionID);
			if (identity == null)
			{
                // The message begins with the calling method's full name, then a newline, then the
                // rejected session ID.
                throw new ApplicationException(Se.AlteTec.Reflection.ReflectionUtil.GetMethodFullName() + "\n" +
                    "The user (" + SessionID + ")is not authenticated.");
			}
			ImageStoreNET.Classes.Data.DataObject o;
			// The object is returned through the out parameter, and only its Filename reaches the
			// caller.
			DataFactory.Instance.GetDataObject(ImageID, out o);
            file_path = o.Filename; 
			
			return file_path;
		}

		[WebMethod(Description = "Generates a unique string.")]
		public string GetUniqueString ()
		{
			// ToString gives the default format of 32 hex digits with hyphens, 36 characters in
			// all.
			return Guid.NewGuid().ToString();
		}


		#endregion
	}
}
