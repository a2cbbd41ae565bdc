/*
 * Event argument type that adds nothing to IVConversionEventArgs beyond its own type.
 */
namespace ImageStoreNET.CMS.Data
{
	public class IVAfterConversionEventArgs : IVConversionEventArgs
	{
	}
}
