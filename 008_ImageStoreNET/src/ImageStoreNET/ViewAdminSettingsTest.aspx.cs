/*
 * An ASP.NET Web Forms page whose load handler does nothing. Its only logic turns one album's
 * direct rights for the current user into an HTML table row of True/False cells.
 */
using System;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;
using ImageStoreNET.CMS.Data;
using ImageStoreNET.Classes.Handlers;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace ImageStoreNET
{
	public class Test : BaseForm
	{
		#region properties
		private string _mceSettings;
		public string MceSettings { get { return "test removed"; } }
		#endregion

		#region events
        private void Page_Load(object sender, EventArgs e)
        {
 
        }

        #endregion

        #region private functions
        private string GetAlbumRights(Album album)
        {
            // The rights value is cast through int into the EffectiveAlbumRights flags enum so
            // that each right can be tested with a bitwise AND below.
            EffectiveAlbumRights effectiveRights = (EffectiveAlbumRights)(int)DataFactory.Instance.GetDirectUserRights(album.Id, CurrentUser);

            // Each flag cell shows "True" or "False", which is how the bool comparison converts
            // when it is joined into the string.
            string rights = "<tr>" +
                "<td>" + album.AlbumTranslatedPath + "</td>" +
                "<td>" + ((EffectiveAlbumRights.Use & effectiveRights) > 0) + "</td>" +
                "<td>" + ((EffectiveAlbumRights.Change & effectiveRights) > 0) + "</td>" +
                "<td>" + ((EffectiveAlbumRights.Move & effectiveRights) > 0) + "</td>" +
                "<td>" + ((EffectiveAlbumRights.View & effectiveRights) > 0) + "</td>" +
                "<td>" + ((EffectiveAlbumRights.Administer & effectiveRights) > 0) + "</td>" +
                "<td>" + ((EffectiveAlbumRights.View & effectiveRights) > 0) + "</td>" + 
                "</tr>";

            return rights;
        }

		#endregion

		#region web code
		/// <summary>
		/// InitializeComponent subscribes Page_Load to Load during initialisation, before the page
		/// reaches its Load stage.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		
	}
}
