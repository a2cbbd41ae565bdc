/*
 * Parses one search term from raw text. The text is trimmed, a leading minus is stripped and
 * recorded as an exclusion, and a term wrapped in exactly two double quotes is unwrapped and
 * recorded as a quoted phrase. ToString rebuilds the same form from the parsed flags and value.
 */
using System;

namespace ImageStoreNET.Classes.Data
{
	public class SearchPhrase
	{
		#region Properties

		private string _value;
		public string Value
		{
			get
			{
				return this._value;
			}
		}

		private bool _exclude;
		public bool Exclude
		{
			get
			{
				return _exclude;
			}
		}

		public bool IsNull
		{
			get
			{
				return this._value == null || this._value.Length == 0;
			}
		}

		private bool _isQuotedPhrase;
		public bool IsQuotedPhrase
		{
			get
			{
				return this._isQuotedPhrase;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Null or whitespace-only input leaves every field at its default, so IsNull is true.
		/// Example: " -\"red car\" " is trimmed, loses the '-', and becomes the value red car with
		/// Exclude and IsQuotedPhrase both true.
		/// </summary>
		public SearchPhrase(string parsableValue)
		{
			if (parsableValue != null)
			{
				parsableValue = parsableValue.Trim();
				if (parsableValue.Length > 0)
				{
					if (parsableValue[0] == '-')
					{
						this._exclude = true;
						// A lone "-" becomes an empty value here. Exclude is then true but IsNull
						// is also true, so ToString returns an empty string.
						parsableValue = parsableValue.Substring(1);
					}

					// Both conditions are needed. For a"b", the text has two quotes but they are
					// not at the ends, so the quotes stay in Value.
					if (CountQuotes(parsableValue) == 2 && parsableValue[0] == '\"' && parsableValue[parsableValue.Length - 1] == '\"')
					{
                        parsableValue = parsableValue.Replace("\"", "");
						this._isQuotedPhrase = true;
					}
					
					this._value = parsableValue;
				}
			}
		}

		#endregion

		#region Helper methods

		private int CountQuotes(string that)
		{
			int quotesCounter = 0;
			for (int i = 0; i < that.Length; i++)
			{
				if (that[i] == '\"')
				{
					quotesCounter++;
				}
			}
			return quotesCounter;
		}

		public override string ToString()
		{
			if (!IsNull)
			{
				return string.Format("{0}{1}{2}{1}",
					(this.Exclude ? "-" : string.Empty),
					(this.IsQuotedPhrase ? "\"" : string.Empty),
					this.Value);
			}
			return string.Empty;
		}

		#endregion
	}
}
