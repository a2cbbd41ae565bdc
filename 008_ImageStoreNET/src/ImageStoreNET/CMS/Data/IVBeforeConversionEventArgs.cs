/*
 * Declares an event-argument type that adds no members to its base, IVConversionEventArgs.
 */
namespace ImageStoreNET.CMS.Data
{
	public class IVBeforeConversionEventArgs : IVConversionEventArgs
	{
	}
}
