/*
 * Enumerates element insert positions; Default aliases Last, so both equal 2.
 */
namespace Se.AlteTec.Xml
{
	public enum ElementInsertPosition
	{
		NotParsed = 0,
		First = 1,
		Last = 2,
		Default = Last,
	}
}
