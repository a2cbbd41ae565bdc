using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Se.AlteTec.Data;

namespace Se.AlteTec
{
	public partial class StringUtil
	{
		private static RandomNumberGenerator rand = null;

		private StringUtil() {}

		[Obsolete("Use GetRandomLetterAndDigit() instead")]
		public static string generateRandomLetterAndDigitString(int length)
		{
			return GenerateRandomLetterAndDigitString(length);
		}

		[CLSCompliant(false)]
		public static string GenerateRandomLetterAndDigitString(int length) 
		{ 
			string returned = "";
			while(returned.Length < length) 
			{
				// Characters are prepended one at a time; a length of zero or less returns an
				// empty string.
				returned = GetRandomLetterAndDigit() + returned; 
			}
				
			return returned; 
		}
		
		[Obsolete("Use GetRandomLetterAndDigit() instead")]
		[CLSCompliant(false)]
		public static char getRandomLetterAndDigit()
		{
			return GetRandomLetterAndDigit();
		}

		public static char GetRandomLetterAndDigit() 
		{ 
			// Created on first use and reused for later calls.
			if(rand == null) 
			{ 
				rand = RandomNumberGenerator.Create(); 
			} 
			char c; 
			byte[] buffer = new byte[1];
			do 
			{ 
				// Single random bytes are drawn until one lies in [49, 122) and is a letter or
				// digit; other bytes are discarded, so the number of draws per call varies.
				rand.GetBytes(buffer);
				c = (char)buffer[0]; 
			} while(c < 49 || c >= 122 || !char.IsLetterOrDigit(c)); 
			
			return c; 
		}

		public static byte[] GetByteArray(string str)
		{
			// Gives two bytes per character, UTF-16 little-endian, with no byte order mark.
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetBytes(str);
		}

		public static bool IsInteger(string str)
		{
			try
			{
				// Any failure gives false, including null, overflow or text not in the current
				// culture's integer format.
				int.Parse(str);				
			}
			catch(Exception)
			{
				return false;
			}
			return true;
		}

		public static int Count(string source, string search)
		{
			if(source == null || search == null || source.Length < 1 || search.Length < 1 || source.Length == 0)
				return 0;
			int returned = 0;
			// Starting one search length before 0 makes the first search begin at index 0. Matches
			// never overlap: Count("aaaa", "aa") is 2.
			int loc = -search.Length;

			while (loc + search.Length < source.Length	&&
				(loc = source.IndexOf(search, loc + search.Length)) != -1)
			{
				returned++;
			}
			return returned;
		}

		/// <summary>
		/// Removes the first startDelimiter...endDelimiter block, returns the remaining text and
		/// puts the inner text in foundText. For example, "a[x]b" with "[" and "]" gives "ab" and
		/// "x". With startAfterNewLine, the rest of each line holding a delimiter is dropped as
		/// well.
		/// </summary>
		public static string FindText(string source, string startDelimiter, string endDelimiter, bool startAfterNewLine, out string foundText)
		{
			foundText = "";
			int startIndex = source.IndexOf(startDelimiter);
			if( startIndex > -1)
			{
				int nextIdx = startIndex + startDelimiter.Length;
				if(startAfterNewLine)
				{
					int newLineIdx = source.IndexOf(Environment.NewLine, nextIdx);
					if(newLineIdx > -1)
					{
						nextIdx = newLineIdx + Environment.NewLine.Length;
					}
				}

				int endIndex = source.IndexOf(endDelimiter, nextIdx);
				// An empty block such as "[]" or a missing end delimiter leaves source unchanged
				// and foundText empty.
				if( endIndex > nextIdx)
				{
					string returned = "";
					if(startIndex > 0)
					{
						returned = source.Substring(0, startIndex);
					}
					foundText = source.Substring(nextIdx, endIndex - nextIdx);

					nextIdx = endIndex + endDelimiter.Length;
					if(nextIdx < source.Length)
					{
						if(startAfterNewLine)
						{
							int tempIdx = source.IndexOf(Environment.NewLine, nextIdx);
							if(tempIdx > -1)
							{
								nextIdx = tempIdx + Environment.NewLine.Length;
							}
						}
						if(nextIdx < source.Length)
						{
							returned += source.Substring(nextIdx);
						}

					}
					source = returned;
				}
			}
			return source;
		}

		public static string[] Split(string source, string delimiter)
		{
			return Split(source, new string[] {delimiter});
		}

		public static string[] Split(string source, string[] delimiters)
		{
			return Split(source, delimiters, false, 0);
		} 

		public static string[] Split(string source, string[] delimiters, bool keepSplitters, RegexOptions options)
		{
			string separator = "";
			// Each delimiter is escaped so it matches literally. Alternatives are tried in list
			// order, so a delimiter that is a prefix of another must come after it.
			foreach(string sep in delimiters)
			{
				if(separator.Length > 0)
				{
					separator += "|";
				}
				string tmpSeparator = Regex.Escape(sep);

				separator += @"(?:" + tmpSeparator + @")";

			}
			if(keepSplitters)
			{
				// The capturing group makes Regex.Split put the matched delimiters into the result
				// between the parts.
				separator = @"(" + separator + @")";
			}

			return Regex.Split(source, separator, options);
		}
        /// <summary>
        /// Find index of matching brace in a sourcestring
        /// </summary>
        /// <param name="input">String witch matching brace has to be found</param>
        /// <param name="startBrace">Beginning brace</param>
        /// <param name="endBrace">Ending brace</param>
        /// <returns>Index for the matching end brace</returns>
        public static int FindMatchingBrace(string input, char startBrace, char endBrace) 
        {
            string returned;
            return FindMatchingToken(input, startBrace.ToString(), endBrace.ToString(), null, null, out returned, false);
        }

		/// <summary>
		/// With nestTokens, returns the index of the first startToken, endToken or optional end
		/// token that is not inside a nest-token pair, and matchedEndToken tells which one matched;
		/// if none is found, returns input.Length with matchedEndToken empty. Without nestTokens,
		/// input is taken to begin just after an opening startToken: "a(b)c)d" with "(" and ")"
		/// returns 5. An unmatched opening throws ArgumentException.
		/// </summary>
		public static int FindMatchingToken(string input, string startToken, string endToken, 
			DictionaryEntry[] nestTokens, string[] optionalEndTokens, out string matchedEndToken, bool useRegExp)
		{
			int endTokenIndex = -1;
            int nestStartIndex = -1;
			int nestedLevel = 0;
			int nestEndCount = 0;
			matchedEndToken = "";
			if(nestTokens != null && nestTokens.Length > 0)
			{
				int fromIndex = 0;
				int endIndex = -1;
				while(true)
				{
					string tempMatchToken;
					string endMatchToken;
					string startMatchToken;

					endTokenIndex = IndexOf(input, endToken, fromIndex, out endMatchToken, useRegExp);
                    nestStartIndex = IndexOf(input, startToken, fromIndex, out startMatchToken, useRegExp);
					endIndex = (endTokenIndex < 0 || (nestStartIndex >= 0 && nestStartIndex < endTokenIndex))
						? nestStartIndex 
						: endTokenIndex;
					matchedEndToken = (endIndex ==  nestStartIndex) ? startMatchToken : endMatchToken;
					for(int i=0;optionalEndTokens != null && i < optionalEndTokens.Length;i++)
					{
						int optionalEndTokenIndex = IndexOf(input, optionalEndTokens[i], fromIndex, out tempMatchToken, useRegExp);
						if(endIndex < 0 || (optionalEndTokenIndex > -1 && optionalEndTokenIndex < endIndex) )
						{
							endIndex = optionalEndTokenIndex;
							matchedEndToken = tempMatchToken;
						}
					}
					if(endIndex == -1)
					{
						matchedEndToken = "";
						return input.Length;
					}

					int nestTokenIndex = -1;
                    int currentFindIndex = -1;
					string currentFindMatchToken = "";
					// Only nest openers between fromIndex and the candidate index count, and the
					// earliest one wins.
					for(int i=0;i<nestTokens.Length;i++)
					{
						string matchToken = "";
                        int tempIndex = IndexOf(input, nestTokens[i].Key.ToString(), 
                            fromIndex, endIndex - fromIndex, out matchToken, useRegExp);
						if(tempIndex != -1)
						{
							if(currentFindIndex == -1 || currentFindIndex > tempIndex)
							{
								currentFindIndex = tempIndex;
								nestTokenIndex = i;
								currentFindMatchToken = matchToken;
							}
						}
					}

					if(nestTokenIndex > -1)
					{
						string nestStartToken = (string)nestTokens[nestTokenIndex].Key.ToString();
						string nestEndToken = (string)nestTokens[nestTokenIndex].Value.ToString();
                        string sourcePart = input.Substring(currentFindIndex + currentFindMatchToken.Length);
						string matchedEndTokenForNested = "";
						// The recursive index is relative to sourcePart, so the opener's position
						// and length and the closer's length are added back; the next search
						// starts after the nest's closing token.
						fromIndex = FindMatchingToken(sourcePart, nestStartToken, nestEndToken, null, null, out matchedEndTokenForNested, useRegExp);
						fromIndex += matchedEndTokenForNested.Length + currentFindIndex + currentFindMatchToken.Length;
					}
					else
					{
						break;
					}
				}
				return endIndex;
			}
			else
			{
				int fromIndex = 0;
				int nextStartIndex = 0;
				while(true)
				{
					string tempMatchToken;

						endTokenIndex = IndexOf(input, endToken, fromIndex, out tempMatchToken, useRegExp);						
						if(endTokenIndex == -1)
						{
							throw new ArgumentException("input string has no matching Token, nestlevel " + (nestedLevel + 1), input);
						}
						fromIndex = endTokenIndex + tempMatchToken.Length;
						matchedEndToken = tempMatchToken;
					nestEndCount++;
					// Every start token between the last scanned point and this end token raises
					// the level; the loop stops once the end tokens found outnumber the start
					// tokens by one.
					if(nestEndCount >= nestedLevel)
					{
						while(true)
						{
							int tempIdx = IndexOf(input, startToken, nextStartIndex, endTokenIndex - nextStartIndex, out tempMatchToken, useRegExp);
							if(tempIdx == -1)
							{
								break;
							}
							else
							{
								nestStartIndex = tempIdx;
							}
							nextStartIndex = nestStartIndex + tempMatchToken.Length;
							nestedLevel ++;
						}
						if(nestEndCount == nestedLevel + 1)
						{
							break;
						}
					}
				}
			}	
			return endTokenIndex;
		}

        /// <summary>
        /// Find sourece String charactor
        /// </summary>
        /// <param name="sourceString">The sourece String for a search (haystack)</param>
        /// <param name="pattern">Pattern String for a search (needle)</param>
        /// <param name="matchValue">The matched text</param>
        /// <param name="useRegex">use regex or simple string method</param>
        /// <returns>found index if found, -1 if NOT faund</returns>
		private static int IndexOf(string sourceString, string pattern, out string matchValue, bool useRegex)
		{
			return IndexOf(sourceString, pattern, 0, out matchValue, useRegex);
		}

		private static int IndexOf(string sourceString, string pattern, int startIndex, out string matchValue, bool useRegex)
		{
			return IndexOf(sourceString, pattern, startIndex, -1, out matchValue, useRegex);
		}

        /// <summary>
        /// Find sourece String charactor
        /// </summary>
        /// <param name="sourceString">The sourece String for a search (haystack)</param>
        /// <param name="pattern">Pattern String for a search (needle)</param>
        /// <param name="startIndex">search start position</param>
        /// <param name="count">search Count</param>
        /// <param name="matchValue">The matched text</param>
        /// <param name="useRegex">use regex or simple string method</param>
        /// <returns>found index if found, -1 if NOT faund</returns>
        private static int IndexOf(string sourceString, string pattern, int startIndex, int count, out string matchValue, bool useRegex)
		{
			if(useRegex)
			{
				return IndexOfRegexp(sourceString, pattern, startIndex, count, out matchValue);
			}
			else
			{
				// In plain mode the matched text is the pattern itself, so callers can add
				// matchValue.Length in both modes.
				matchValue = pattern;
				if(count < 0)
				{
					return sourceString.IndexOf(pattern, startIndex);
				}
				else
				{
					return sourceString.IndexOf(pattern, startIndex, count);
				}
			}
		}

        /// <summary>
        /// regular expression found name Calling Position
        /// </summary>
        /// <param name="sourceString">The sourece String for a search (haystack)</param>
        /// <param name="pattern">Pattern String for a search (needle)</param>
        /// <param name="startIndex">search start position</param>
        /// <param name="count">search Count</param>
        /// <param name="matchValue">The matched text</param>
        /// <returns>found index if found, -1 if NOT faund</returns>
		public static int IndexOfRegexp(string sourceString, string pattern, int startIndex, int count,  out string matchValue)
		{
			matchValue = "";
			// The search runs on a substring, so regex anchors apply at startIndex and the match
			// index is shifted back to the full string. A count past the end throws
			// ArgumentOutOfRangeException. Matching is always Singleline and IgnoreCase.
			string str = sourceString.Substring(startIndex);
			if(count >= 0)
			{
				str = str.Substring(0, count);
			}
			Match m = Regex.Match(str, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
			if (m.Success)
			{
                matchValue = m.Value;
				return m.Index + startIndex;
			}
			return -1;
		}

		public static string GetMD5Hash(string text, int maxCharacters)
		{
			// maxCharacters becomes a byte count: 8 keeps 4 bytes and 7 keeps 3. "{0:x}" does not
			// pad, so a byte below 16 adds only one character.
			maxCharacters /= 2;
			System.Security.Cryptography.MD5 md5Provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
			// The hash covers the UTF-16 little-endian bytes of text.
			byte[] bytes = System.Text.Encoding.Unicode.GetBytes(text); 
			byte[] resultBytes = md5Provider.ComputeHash(bytes);
			StringBuilder md5hash = new StringBuilder();
			for(int i=0; i < resultBytes.Length && i < maxCharacters; i++)
			{
				md5hash.AppendFormat("{0:x}", resultBytes[i]);
			}
			return md5hash.ToString();
		}

        /// <summary>
        /// Binds an string with given hashtable-data.
        /// </summary>
        /// <param name="text">string</param>
        /// <param name="data">HashtableString data</param>
        /// <returns>string</returns>
        public static string BindDataString(string text, HashtableString data)
        {
            return BindDataString(text, (object)data);
        }

        /// <summary>
        /// Binds an string with given objekt-data.
        /// </summary>
        /// <param name="text">string</param>
        /// <param name="data">object data</param>
        /// <returns>string</returns>
        public static string BindDataString(string text, object data)
        {
            return BindEvaluator.Eval(text, data);
        }

        public static int ToInt32(object obj)
        {
            return ToInt32(obj, 0);
        }

        public static int ToInt32(object obj, int defaultValue)
        {
            if (obj == null)
            {
                return defaultValue;
            }
            // Values that are not strings are parsed from their ToString text.
            return ToInt32(obj.ToString(), defaultValue);
        }

        public static int ToInt32(string str, int defaultValue)
        {
            try
            {
                // Null, malformed and out-of-range text all give defaultValue.
                return int.Parse(str);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static int ToInt32(string str)
        {
            return ToInt32(str, 0);
        }
        /// <summary>
        /// Parse provided String as Integer, then returns defaultValue if parsing is faild
        /// </summary>
        /// <param name="str">String converted to Integer</param>
        /// <param name="defaultValue">Integer returned if parsing is faild</param>
        /// <returns>Parsed Value, or defaultValue if parsing is faild</returns>
        public static int ToInt(string str,int defaultValue)
        {
            try
            {
                return int.Parse(str);
            }
            catch
            {
                return defaultValue;
            }
        }

		public static int ToInt(string str)
		{
			return ToInt32(str, 0);
		}

        public static short ToInt16(string str, short defaultValue)
        {
		    try
		    {
			    return short.Parse(str);
		    }
            catch
            {
                return defaultValue;
            }
        }

	    public static short ToShort(string str, short defaultValue)
	    {
		    return ToInt16(str, defaultValue);
	    }

		/// <summary>
		/// Parse provided String as bool, then returns defaultValue if parsing is faild
		/// </summary>
		/// <param name="str">String converted to bool</param>
		/// <param name="defaultValue">bool returned if parsing is faild</param>
		/// <returns>Parsed Value, or defaultValue if parsing is faild</returns>
		public static bool ToBool(string str,bool defaultValue)
		{
			try
			{
				// Accepts only "true" or "false", ignoring case and surrounding white space; "1"
				// or "yes" give defaultValue.
				return bool.Parse(str);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Parse provided String as float, then returns defaultValue if parsing is faild
		/// </summary>
		/// <param name="str">String converted to float</param>
		/// <param name="defaultValue">float returned if parsing is faild</param>
		/// <returns>Parsed Value, or defaultValue if parsing is faild</returns>
		public static float ToFloat(string str,float defaultValue)
		{
			try
			{
				// Parsed with the current culture, so the expected decimal separator depends on
				// it.
				return float.Parse(str);
			}
			catch
			{
				return defaultValue;
			}
		}
	}

	public delegate string CoderDelegate(string value);
}
