using System.IO;
using System.Text.RegularExpressions;

namespace ImageVault
{
    /// <summary>
    /// Helpers that turn arbitrary text into file-name or identifier-safe strings.
    /// </summary>
    public static class IVStringUtil
    {
        private static string _illegalFilenameCharPattern;

        private static string IllegalFilenameCharPattern
        {
            get
            {
                // Built once on first use: the platform's invalid file-name characters plus ', $,
                // ; and \, escaped and wrapped in a character class.
                return _illegalFilenameCharPattern ??
                       (_illegalFilenameCharPattern = "[" +
                                                      Regex.Escape(new string(Path.GetInvalidFileNameChars()) +
                                                                   "'$;\\") + "]");
            }
        }

        public static string MakeValidFileName(string filename)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(filename))
            {
                return filename;
            }

            // Each illegal character becomes one underscore, so length is kept; on Windows "a:b"
            // gives "a_b".
            return Regex.Replace(filename, IllegalFilenameCharPattern, "_", RegexOptions.Compiled);
        }

        /// <summary>
        /// Makes a string out of arg containing any of the characters in range 0-9, a-z, A-Z, ~, _ or -
        /// return a string containing any of the characters in range 0-9, a-z, A-Z, ~, _ or -
        /// </summary>
        public static string MakeRestrictedString(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return arg;
            }

            // Spaces go first, so they become underscores rather than hyphens.
            arg = arg.Replace(" ", "_");
            arg = Regex.Replace(arg, "[^0-9A-Za-z~_-]", "-", RegexOptions.Compiled);
            // Collapses runs of hyphens: "a b!?c" becomes "a_b--c", then "a_b-c".
            return Regex.Replace(arg, "-+", "-", RegexOptions.Compiled);
        }
    }
}
