using System;
using System.Collections;

namespace Se.AlteTec.Text
{
	/// <summary>
	/// A text and the tokens it was split into by StringTokenizerFactory.
	/// </summary>
	public class TokenizerGroupToken
	{
		string _text;
		ArrayList _tokens;

		internal TokenizerGroupToken(string text, ArrayList tokens)
		{
			_text = text;
			_tokens = tokens;
		}

		/// <summary>
		/// The tokens, trimmed; none for an empty text.
		/// </summary>
		public string[] Split()
		{
			return (string[])_tokens.ToArray(typeof(string));
		}

		public override string ToString()
		{
			return _text;
		}
	}
}
