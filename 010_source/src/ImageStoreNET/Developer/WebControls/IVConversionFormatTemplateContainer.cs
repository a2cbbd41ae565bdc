/*
 * Naming container that carries one conversion format, fixed at construction and exposed read-only
 * through CurrentFormat, so templates instantiated inside it can bind to that format.
 */
using System.Web.UI;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls
{
	/// <summary>
	/// Summary description for IVConversionFormatTemplateContainer.
	/// </summary>
	public class IVConversionFormatTemplateContainer : Control, INamingContainer
	{
		private IVConversionFormat _conversionFormat;

		public IVConversionFormat CurrentFormat
		{
			get { return _conversionFormat; }
		}

		public IVConversionFormatTemplateContainer(IVConversionFormat conversionFormat)
		{
			_conversionFormat = conversionFormat;
		}
	}
}
