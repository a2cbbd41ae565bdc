using System;

namespace Se.AlteTec
{
	public class MathUtil
	{
		private MathUtil() {}

		/// <summary>
		/// Inverts the lowest bits of value, e.g. InvertBits(5, 4) is 10 (0101 to 1010).
		/// </summary>
		public static int InvertBits(int value, int bits)
		{
			int mask = bits >= 32 ? -1 : (1 << bits) - 1;
			return (value ^ mask) & mask;
		}
	}
}
