/*
 * Wraps one IVMetaData entry as the naming container that ItemTemplate is instantiated into,
 * exposing it as CurrentMetaData.
 */
using System.Web;
using System.Web.UI;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls {
	public class IVMetaDataTemplateContainer : Control, INamingContainer {
		private IVMetaData _metaData;

		#region Properties
		public IVMetaData CurrentMetaData {
			get { return _metaData; }
		}
		#endregion
		public IVMetaDataTemplateContainer(IVMetaData metaData) {
			_metaData=metaData;
		}
	}
}
