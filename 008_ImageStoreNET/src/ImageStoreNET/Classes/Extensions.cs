/*
 * Returns the fallback when a string is null or empty, otherwise the string itself.
 * Whitespace-only strings are kept.
 */
namespace ImageStoreNET.Classes
{

    public static class Extensions
    {
        public static string IfNullOrEmpty(this string instance, string fallbackValueToReturnIfInstanceIsNullOrEmpty)
        {
            return string.IsNullOrEmpty(instance) ? fallbackValueToReturnIfInstanceIsNullOrEmpty : instance;
        }
    }

}
