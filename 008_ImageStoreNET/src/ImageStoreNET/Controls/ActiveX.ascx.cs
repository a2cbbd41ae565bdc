using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Handlers;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Controls 
{
	/// <summary>
	/// This control is used to handle the Activex menu choices.
	/// </summary>
	public class ActiveX : BaseControl
	{
    #region Fields (10) 

    private bool? _useActiveX;
    private string _messageSoapNotInstalled;
    private string _connectionFailedMessage;
    private string _clientDeployURL;
    private bool? _showActiveXOption;

    #endregion Fields 

    #region Properties (7) 

    /// <summary>
    /// Gets a value indicating whether the ActiveX menu option is being used.
    /// </summary>
    /// <value><c>true</c> if [use active X]; otherwise, <c>false</c>.</value>
    public bool UseActiveX
    {
      get
      {
        // The flag is true whenever the query string has a UseActiveX key, whatever its value
        // (even empty). The result is cached for the life of this control instance.
        if (!_useActiveX.HasValue)
        {
          _useActiveX = (Request.QueryString["UseActiveX"] != null);
        }
        return _useActiveX.Value;
      }
    }
    /// <summary>
    /// Gets the message soap not installed.
    /// </summary>
    /// <value>The message soap not installed.</value>
    protected string MessageSoapNotInstalled
    {
      get
      {
        // Cached after the first lookup. If the translation lookup yields null, it is repeated on
        // every read.
        if (_messageSoapNotInstalled == null)
        {
          _messageSoapNotInstalled = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
        }
        return _messageSoapNotInstalled;
      }
    }
    /// <summary>
    /// Gets the connection failed message.
    /// </summary>
    /// <value>The connection failed message.</value>
    protected string ConnectionFailedMessage
    {
      get
      {
        if (_connectionFailedMessage == null)
        {
          _connectionFailedMessage = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/WebServiceConnectionFailedMessage");
        }
        return _connectionFailedMessage;
      }
    }
    /// <summary>
    /// Gets the client deploy URL.
    /// </summary>
    /// <value>The client deploy URL.</value>
    protected string ClientDeployURL
    {
      get
      {
        if (_clientDeployURL == null)
        {
          _clientDeployURL = DataFactory.Instance.ClientDeployURL;
        }
        return _clientDeployURL;
      }
    }
    /// <summary>
    /// Gets a value indicating whether to the show active X option.
    /// </summary>
    /// <value><c>true</c> if [show active X option]; otherwise, <c>false</c>.</value>
    protected bool ShowActiveXOption
    {
      get
      {
        if (!_showActiveXOption.HasValue)
        {
          // Both conditions must hold: the setting is on and the user agent contains "MSIE". The
          // match is case-sensitive, and a missing user agent gives false.
          _showActiveXOption = DataFactory.Instance.UseOldActiveXUploadComponent &&
                                (Request.UserAgent != null && Request.UserAgent.IndexOf("MSIE") > -1);
        }
        return _showActiveXOption.Value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the current user has upload rights.
    /// </summary>
    /// <value><c>true</c> if [current user has upload rights]; otherwise, <c>false</c>.</value>
    protected bool CurrentUserHasUploadRights
    {
        get
        {
            try
            {
                // Not cached, so each read queries the rights again. Any exception from the lookup
                // is swallowed and reported as no upload rights. Only a rights value above zero
                // counts.
                return DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0;
            }
            catch { }

            return false;
        }
    }
    #endregion Properties 

    #region Event Handlers (1) 

    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }
    #endregion Event Handlers 

  }
}
