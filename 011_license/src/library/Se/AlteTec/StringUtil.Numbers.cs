using System;
using System.Globalization;

namespace Se.AlteTec
{
	public partial class StringUtil
	{
		public static long ToLong(string str)
		{
			return ToLong(str, 0);
		}

		/// <summary>
		/// Parse provided String as long, then returns defaultValue if parsing is faild
		/// </summary>
		public static long ToLong(string str, long defaultValue)
		{
			long value;
			// Null, non-numeric or out-of-range text falls through to the default.
			if (str != null && long.TryParse(str.Trim(), out value))
				return value;
			return defaultValue;
		}

		/// <summary>
		/// Parse provided String as decimal ("1.5" or "1,5"), then returns defaultValue if parsing is faild
		/// </summary>
		public static decimal ToDecimal(string str, decimal defaultValue)
		{
			decimal value;
			// Comma becomes a dot and parsing uses the invariant culture, so "1,5" gives 1.5 on
			// any machine locale.
			if (str != null && decimal.TryParse(str.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
				return value;
			return defaultValue;
		}
	}
}
