/*
 * Splits text at separators by walking it one character at a time, keeping the open quote and the
 * bracket depth as state, then wraps the trimmed tokens in a TokenizerGroupToken.
 */
using System;
using System.Collections;
using System.Text;

namespace Se.AlteTec.Text
{
	/// <summary>
	/// Splits text at separators, but not inside quotes ("..." or '...') or brackets ((), [], {}):
	/// Tokenize("1, 'a,b', f(2,3)", new string[] { "," }).Split() gives "1", "'a,b'" and "f(2,3)".
	/// </summary>
	public class StringTokenizerFactory
	{
		const string OpenBrackets = "([{";
		const string CloseBrackets = ")]}";

		public TokenizerGroupToken Tokenize(string text, string[] separators)
		{
			ArrayList tokens = new ArrayList();
			// Null or blank text gives no tokens; any other text gives at least one, so "a," gives
			// "a" and "".
			if (text == null || text.Trim().Length == 0)
				return new TokenizerGroupToken(text, tokens);
			StringBuilder token = new StringBuilder();
			char quote = '\0';
			int depth = 0;
			int i = 0;
			while (i < text.Length)
			{
				char c = text[i];
				// Inside quotes only the same quote character ends them, so brackets and
				// separators there stay in the token.
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '"' || c == '\'')
					quote = c;
				else if (OpenBrackets.IndexOf(c) > -1)
					depth++;
				else if (CloseBrackets.IndexOf(c) > -1 && depth > 0)
					depth--;
				else if (depth == 0)
				{
					string separator = FindSeparator(text, i, separators);
					if (separator != null)
					{
						tokens.Add(token.ToString().Trim());
						token.Length = 0;
						i += separator.Length;
						continue;
					}
				}
				token.Append(c);
				i++;
			}
			tokens.Add(token.ToString().Trim());
			return new TokenizerGroupToken(text, tokens);
		}

		/// <summary>
		/// Separators are tried in array order, so a longer separator must come before any
		/// separator that is its prefix.
		/// </summary>
		static string FindSeparator(string text, int index, string[] separators)
		{
			foreach (string separator in separators)
			{
				if (separator.Length > 0 && string.CompareOrdinal(text, index, separator, 0, separator.Length) == 0)
					return separator;
			}
			return null;
		}
	}
}
