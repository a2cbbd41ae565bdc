/*
 * Parses one search token into a value with two flags. The exclude flag is set by a leading '-',
 * and the quoted flag is set when the token is wrapped in exactly two quotes. ToString rebuilds
 * the token from these parts.
 */
using System;


namespace ImageStoreNET.Classes.Data
{
	public class SearchPhrase
	{
        #region Fields

        private string _value;
        private bool _exclude = false;
        private bool _isQuotedPhrase = false;

        #endregion Fields
		
        #region Properties

        public string Value
        {
            get { return _value; }
        }

        public bool Exclude
        {
            get { return _exclude; }
        }

        public bool IsNull
        {
            // Also true when parsing leaves an empty value, such as for the input "-".
            get { return _value == null || _value.Length == 0; }
        }

        public bool IsQuotedPhrase
        {
            get { return _isQuotedPhrase; }
        }
        
        #endregion Properties

        #region Constructors
		
		/// <summary>
		/// Example: "  -\"red car\" " trims to -"red car", sets Exclude, drops the '-', and finds
		/// exactly two quotes at both ends, giving Value red car with IsQuotedPhrase. Only one
		/// leading '-' is stripped: "--x" gives Value "-x". Text after the '-' is not trimmed
		/// again.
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
                        _exclude = true;
                        parsableValue = parsableValue.Substring(1);
                    }

                    // Needs exactly two quotes, one first and one last; "a\"b" or three quotes
                    // leave the quotes in Value.
                    if (CountQuotes(parsableValue) == 2 && parsableValue[0] == '\"' && parsableValue[parsableValue.Length - 1] == '\"')
                    {
                        // With exactly two quotes at the ends, this removes only those outer two.
                        parsableValue = parsableValue.Replace("\"", "");
                        _isQuotedPhrase = true;
                    }

                    _value = parsableValue;
                }
            }
        }

        #endregion Constructors

        #region Private methods

        private int CountQuotes(string that)
        {
            int count = 0;

            for (int i = 0; i < that.Length; i++)
            {
                if (that[i] == '\"')
                {
                    count++;
                }
            }

            return count;
        }

        #endregion Private methods

        #region ToStringImplementation

        /// <summary>
        /// Rebuilds the token. Example: Exclude with quoted red car gives -"red car". An empty or
        /// null value gives "" even when Exclude is set.
        /// </summary>
        public override string ToString()
		{
            if (!this.IsNull)
            {
                return (this.Exclude ? "-" : "") + (this.IsQuotedPhrase ? "\"" : "") + this.Value + (this.IsQuotedPhrase ? "\"" : "");
            }
            else
            {
                return "";
            }
		}

		#endregion
	}
}
