using System;
using System.Collections;
using System.Text;


namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Ordered list of SearchPhrase parsed from a search string.
    /// </summary>
    public class SearchPhraseList : CollectionBase
    {
        #region Properties

        public SearchPhrase this[int i]
        {
            get { return (SearchPhrase)this.List[i]; }
            set { this.List[i] = value; }
        }

        #endregion Properties

        #region Constructors

        public SearchPhraseList()
        {
        }

        /// <summary>
        /// Parses a string for parsable (quoted) phrases and add them to the list. Everything else is split on white space.
        /// -phrase excludes the phrase instead of including it (Google style).
        /// +phrase does nothing since it is default to include phrase.
        /// </summary>
        /// <param name="parsableSearchString"></param>
        public SearchPhraseList(string parsableSearchString)
        {
            if (parsableSearchString != null)
            {
                parsableSearchString = parsableSearchString.Trim();

                if (parsableSearchString.Length > 0)
                {
                    // Runs only while the quote count is positive and even. Each pass removes one
                    // pair, so the parity holds and the loop ends at zero. With an odd count no
                    // phrase is extracted, and the quotes stay inside the words.
                    while (ContainsEvenQuotes(parsableSearchString))
                    {
                        // At least an even amount of parsable phrases found, parse until there are no more phrases left.
                        int startQouteIndex = parsableSearchString.IndexOf('\"');
                        bool exclude = false;

                        // Found a parsable phrase.
                        if (startQouteIndex > 0 && parsableSearchString[startQouteIndex - 1] == '-') // exclude
                        {
                            startQouteIndex--;
                            exclude = true;
                        }
                        else if (startQouteIndex > 0 && parsableSearchString[startQouteIndex - 1] == '+') // include. this is default even without the +
                        {
                            startQouteIndex--;
                            exclude = true; // assigns exclude to true and then removes the -/+ merely below only to simplify things some
                        }

                        // The search starts just past the opening quote, which lies one character
                        // further when a sign was included in the start.
                        int endQouteIndex = parsableSearchString.IndexOf('\"', startQouteIndex + (exclude ? 2 : 1));

                        // Pick up any phrase preceding the parsable
                        string stPre = "";
                        if (startQouteIndex > 0)
                        {
                            stPre = parsableSearchString.Substring(0, startQouteIndex);
                        }

                        // Pick up any phrase following the parsable
                        string stPost = "";
                        if (endQouteIndex < parsableSearchString.Length - 1)
                        {
                            stPost = parsableSearchString.Substring(endQouteIndex + 1);
                        }

                        // The part runs from the sign or opening quote through the closing quote.
                        // SearchPhrase decides exclusion from a leading '-'.
                        string stParsablePart = parsableSearchString.Substring(startQouteIndex, endQouteIndex - startQouteIndex + 1);
                        if (exclude && stParsablePart[0] == '+') // remove now superfluous +
                        {
                            stParsablePart = stParsablePart.Substring(1);
                        }

                        // Assign what is left to the original variable
                        parsableSearchString = stPre.Trim() + " " + stPost.Trim();
                        // The joining space keeps the text on either side of the phrase as
                        // separate words, so a"b c"d leaves "a d". Trim drops the space when one
                        // side is empty.
                        parsableSearchString = parsableSearchString.Trim();

                        // Create a new SearchPhrase and add it to the list
                        SearchPhrase searchPhrase = new SearchPhrase(stParsablePart);
                        // An empty pair "" gives an empty phrase, which is dropped.
                        if (!searchPhrase.IsNull)
                        {
                            this.Add(searchPhrase);
                        }
                    } // end while

                    parsableSearchString = parsableSearchString.Trim();
                    if (parsableSearchString.Length > 0)
                    {
                        // Check the remaining string for semi-parsables (words preceded by + or -) and add them to the list
                        // Use split on white space

                        if (parsableSearchString.IndexOf(' ') > -1)
                        {
                            // Only the space character separates words. Split leaves empty entries
                            // for repeated spaces, and those are skipped.
                            string[] stArray = parsableSearchString.Split(' ');
                            foreach (string s in stArray)
                            {
                                if (s != null && s.Trim().Length > 0)
                                {
                                    SearchPhrase searchPhrase = new SearchPhrase(s.Trim());
                                    if (!searchPhrase.IsNull)
                                    {
                                        this.Add(searchPhrase);
                                    }
                                }
                            }
                        }
                        else
                        {
                            SearchPhrase searchPhrase = new SearchPhrase(parsableSearchString);
                            if (!searchPhrase.IsNull)
                            {
                                this.Add(searchPhrase);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zero quotes returns false, which is what ends the extraction loop.
        /// </summary>
        private bool ContainsEvenQuotes(string that)
        {
            int counter = 0;

            for (int i = 0; i < that.Length; i++)
            {
                if (that[i] == '\"')
                {
                    counter++;
                }
            }

            if (counter > 0 && counter % 2 == 0)
            {
                return true;
            }

            return false;
        }
        #endregion Constructors

        #region Methods
        
        public int Add(SearchPhrase searchPhrase)
        {
            return this.List.Add(searchPhrase);
        }

		public void Remove(SearchPhrase searchPhrase)
		{
			this.List.Remove(searchPhrase);
		}

		/// <summary>
		/// Compares references, so a different phrase with the same text is not found. Returns -1
		/// when absent.
		/// </summary>
		public int GetIndex(SearchPhrase searchPhrase)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (this[i] == searchPhrase) 
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// CollectionBase throws ArgumentOutOfRangeException when index is below 0 or above Count.
		/// </summary>
		public void Insert(int index, SearchPhrase searchPhrase)
		{
			this.List.Insert(index, searchPhrase);
		}

		#endregion

		#region ToStringImplementation

		public override string ToString()
		{
			return "SearchPhraseList with " + this.Count + " phrases." + Environment.NewLine + this.Join(Environment.NewLine);
		}

		/// <summary>
		/// The delimiter follows every phrase, including the last: phrases a and -b joined with ","
		/// give "a,-b,". An empty list gives "".
		/// </summary>
		public string Join(string delimiter)
		{
			StringBuilder sb = new StringBuilder();
            
			foreach (SearchPhrase searchPhrase in this)
			{
				sb.Append(searchPhrase.ToString() + delimiter);
			}

			return sb.ToString();
		}

		#endregion

        #region Collection overrides

        /// <summary>
        /// These tests use is, so subclasses of SearchPhrase are accepted. Null is refused with
        /// ArgumentException rather than NullReferenceException.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is SearchPhrase))
            {
                throw new System.ArgumentException("value must be of type SearchPhrase.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            if (!(value is SearchPhrase))
            {
                throw new System.ArgumentException("value must be of type SearchPhrase.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is SearchPhrase))
            {
                throw new System.ArgumentException("newValue must be of type SearchPhrase.", "newValue");
            }
        }

        protected override void OnValidate(object value)
        {
            if (!(value is SearchPhrase))
            {
                throw new System.ArgumentException("value must be of type SearchPhrase.");
            }
        }
        
        #endregion Collection overrides	
	}
}
