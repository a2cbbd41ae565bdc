/*
 * Lenient integer parsing: null, empty, non-numeric or overflowing text gives the default, so
 * ToInt("12") is 12 and ToInt("x") or ToInt("99999999999") is 0.
 */
using System;

namespace DradeRa.Edit.Beldavia.DradeRa.Tools
{
	/// <summary>
	/// Summary description for StringTool.
	/// </summary>
	public class StringTool
	{
		static StringTool()
		{
		}

		#region public static methods

		internal static int ToInt(string that)
		{
			return ToInt(that, 0);
		}

		internal static int ToInt(string that, int defaultValue)
		{
			int retVal;

			if( that != null && that.Length > 0 ) 
			{

				try
				{
					retVal = Int32.Parse(that);
				}
				catch(Exception) 
				{
					retVal = defaultValue;
				}
			}
			else
			{
				return defaultValue;
			}

			return retVal;
		}
		
		#endregion
	}
}
