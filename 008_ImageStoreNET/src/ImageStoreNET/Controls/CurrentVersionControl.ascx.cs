/*
 * Exposes the ImageVault version string taken from DataFactory to the control's markup, reading it
 * once per control instance and caching it. ProgrammersComment throws away any assigned value and
 * returns null, and Page_Load does nothing.
 */
namespace ImageStoreNET.Controls
{
	#region Usings

	using System;
	using System.Web;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using ImageStoreNET.Classes.Data;


	#endregion

	/// <summary>
	///		Summary description for CurrentVersionControl.
	///	</summary>
	public class CurrentVersionControl : UserControl
	{
        #region Fields (1)

        private string _currentVersion;

        #endregion Fields 

        #region Properties (2)

        protected string CurrentVersion
		{
			get
			{
                // Null means not yet read, so if the factory returns null it is asked again on the
                // next read.
                if(this._currentVersion == null)
                {
                    this._currentVersion = DataFactory.Instance.ImageVaultVersion;
                }

                return this._currentVersion;
			}
		}

		public string ProgrammersComment
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

        #endregion Properties 

        #region Event Handlers (1)

        protected void Page_Load(object sender, EventArgs e)
		{
		}

        #endregion Event Handlers 
	}
}
