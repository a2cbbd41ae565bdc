using System;

namespace Se.AlteTec
{
	/// <summary>
	/// String extension methods.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Parses the string as an int; 0 if it is null or not a number.
		/// </summary>
		public static int ToInt(this string str)
		{
			return StringUtil.ToInt32(str, 0);
		}

		/// <summary>
		/// Parses the string as an int; defaultValue if it is null or not a number.
		/// </summary>
		public static int ToInt(this string str, int defaultValue)
		{
			return StringUtil.ToInt32(str, defaultValue);
		}
	}
}
