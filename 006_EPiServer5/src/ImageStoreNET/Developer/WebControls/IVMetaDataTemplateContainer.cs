using System.Web.UI;

using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// Naming container for one metadata item, so a template can bind to CurrentMetaData.
	/// </summary>
	public class IVMetaDataTemplateContainer : Control, INamingContainer
	{
		#region Member Variables

		IVMetaData _metaData;

		#endregion

		#region Constructors

		public IVMetaDataTemplateContainer( IVMetaData metaData )
		{
			_metaData = metaData;
		}

		#endregion

		#region Properties

		public IVMetaData CurrentMetaData { get { return _metaData; } }

		#endregion
	}
}
