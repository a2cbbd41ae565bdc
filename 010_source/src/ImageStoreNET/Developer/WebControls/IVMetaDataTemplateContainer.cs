using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ImageStoreNET.Classes.Data;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// Class used as a Container for rendering of a template of type IVMetaData
	/// </summary>
	public class IVMetaDataTemplateContainer : Control, INamingContainer
	{
		/// <summary>
		/// Assigned only in the constructor, so every binding within one template instance reads
		/// the same metadata.
		/// </summary>
		private ImageStoreNET.Developer.Core.IVMetaData _metaData;

		/// <summary>
		/// The IVMetaData which is to be rendered
		/// </summary>
		public ImageStoreNET.Developer.Core.IVMetaData CurrentMetaData
		{
			get
			{
				return _metaData;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="metaData">The IVMetaData which is to be rendered</param>
		public IVMetaDataTemplateContainer(ImageStoreNET.Developer.Core.IVMetaData metaData)
		{
			// Stored without a null check, so CurrentMetaData returns null if null was passed.
			_metaData = metaData;
		}
	}
}
