/*
 * Exposes per-request values to an upload page: a query-string switch, two translated error
 * messages, the client deploy URL, whether to offer the ActiveX upload option, and whether the
 * current user may upload. Each value is computed on first read and cached in its field.
 */
using System;
using ImageStoreNET.Classes;
using ImageStoreNET.Classes.Data;
using ImageStoreNET.Classes.Util;

namespace ImageStoreNET.Edit
{
	public class ActiveX : EditBaseForm
	{
		/// <summary>
		/// Null means not read yet; after the first read it holds the result.
		/// </summary>
		private bool? _useActiveX;

		public bool UseActiveX
		{
			get
			{
				if (!_useActiveX.HasValue)
				{
					// Only the key's presence counts, so "?UseActiveX=0" and "?UseActiveX=" both
					// give true.
					_useActiveX = Request.QueryString["UseActiveX"] != null;
				}
				return _useActiveX.Value;
			}
		}

		private string _messageSoapNotInstalled;
		protected string MessageSoapNotInstalled
		{
			get
			{
				if (_messageSoapNotInstalled == null)
				{
					_messageSoapNotInstalled = TranslateClass.Translate("/ImageStoreEPi/EditImageStore/Menu/MessageSoapNotInstalled");
				}
				return _messageSoapNotInstalled;
			}
		}

		private string _connectionFailedMessage;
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

		private string _clientDeployURL;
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

		private bool? _showActiveXOption;
		protected bool ShowActiveXOption
		{
			get
			{
				if (!_showActiveXOption.HasValue)
				{
					// All three checks must hold. The null test comes before IndexOf, so a request
					// without a user agent gives false instead of throwing.
					_showActiveXOption = DataFactory.Instance.UseOldActiveXUploadComponent && Request.UserAgent != null && Request.UserAgent.IndexOf("MSIE") > -1;
				}

				return _showActiveXOption.Value;
			}
		}

		protected bool CurrentUserHasUploadRights
		{
			get
			{
				try
				{
					// Rights above zero allow upload; any exception during the check gives false.
					return DataFactory.Instance.GetEffectiveRights(RightsType.UploadAlbumRight, CurrentUser).Value > 0;
				}
				catch
				{
				}
				return false;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
		}
	}
}
