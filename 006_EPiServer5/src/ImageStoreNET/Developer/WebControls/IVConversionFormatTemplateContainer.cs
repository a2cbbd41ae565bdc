/*
 * Naming container for a template, exposing the conversion format being rendered as CurrentFormat
 * for data-binding expressions.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using ImageStoreNET.Developer.Core;

namespace ImageStoreNET.Developer.WebControls {
    public class IVConversionFormatTemplateContainer : Control, INamingContainer {
        private IVConversionFormat _conversionFormat;
        
        public IVConversionFormat CurrentFormat {
            get { return _conversionFormat; }
        }
        public IVConversionFormatTemplateContainer(IVConversionFormat conversionFormat) {
            _conversionFormat = conversionFormat;
        }
    }
}
