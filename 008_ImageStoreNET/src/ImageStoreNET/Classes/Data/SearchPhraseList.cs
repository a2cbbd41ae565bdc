/*
 * Parses a free-text search string into an ordered list of SearchPhrase items, held in a
 * CollectionBase that accepts only SearchPhrase values. The parsing constructor first pulls out
 * each double-quoted phrase, keeping a leading minus or dropping a leading plus, then splits what
 * is left on single spaces. Quoted phrases are therefore added before loose words, whatever their
 * position in the input. Join and ToString render the items in list order.
 */
using System;
using System.Collections;
using System.Text;

namespace ImageStoreNET.Classes.Data
{
	public class SearchPhraseList : CollectionBase
	{
		public SearchPhrase this[int i]
		{
			get{ return (SearchPhrase) List[i];}
			set{ List[i] = value;}
		}

	    public SearchPhraseList()
        {}

        /// <summary>
        /// Null, empty or whitespace-only input leaves the list empty.
        /// </summary>
        public SearchPhraseList(string parsableSearchString)
        {
            if (parsableSearchString != null)
            {
                parsableSearchString = parsableSearchString.Trim();
                if (parsableSearchString.Length > 0)
                {
                    // Each pass removes one pair of quotes, so an even count stays even and the
                    // loop ends when none remain. With an odd count the loop never runs and the
                    // quotes stay inside the words: my "sweet home gives my, "sweet and home.
                    while (ContainsEvenQuotes(parsableSearchString))
                    {
//      "my sweet home"
//      -"my sweet home"
//      my sweet "home AND garden"
//      my sweet "home AND garden" world
//                      0123456789
                        // Pick out first phrase and strip it from the search string
                        var startQuote = parsableSearchString.IndexOf('"');
                        // check for not w/ - and AND w/ +
                        bool startQuoteIncludesMinusOrPlus = false;
                        // A sign directly before the opening quote belongs to the phrase, so
                        // startQuote moves back one character onto it.
                        if (startQuote > 0 && parsableSearchString[startQuote - 1] == '-')
                        {
                            startQuote -= 1;
                            startQuoteIncludesMinusOrPlus = true;
                        }
                        else if (startQuote > 0 && parsableSearchString[startQuote - 1] == '+')
                        {
                            startQuote -= 1;
                            startQuoteIncludesMinusOrPlus = true;
                        }
                        // The search for the closing quote starts just past the opening quote,
                        // stepping over the sign if one was taken. The even quote count means a
                        // closing quote is always found.
                        var finalQuote = parsableSearchString.IndexOf('"', startQuote + (startQuoteIncludesMinusOrPlus ? 2 : 1));

                        string before = "";
                        if (startQuote > 0)
                            before = parsableSearchString.Substring(0, startQuote);
                        string after = "";
                        // When the closing quote is the last character, after stays empty.
                        if (finalQuote < parsableSearchString.Length - 1)
                            after = parsableSearchString.Substring(finalQuote + 1);
                        // Example: for my sweet "home AND garden" world, startQuote is 9 and
                        // finalQuote is 25. The phrase is the 17 characters from quote to quote,
                        // before is my sweet and after is world.
                        string phrase = parsableSearchString.Substring(startQuote, finalQuote - startQuote + 1);
                        // A minus stays on the phrase but a plus is removed, so +"a b" and "a b"
                        // give the same phrase text.
                        if (startQuoteIncludesMinusOrPlus && (phrase[0] == '+'))
                            phrase = phrase.Substring(1); // kick off the +
                        // The remaining text is rejoined with one space so that the words on
                        // either side stay apart; in the example this leaves my sweet world.
                        parsableSearchString = (before.Trim() + " " + after.Trim()).Trim();

                        var searchPhrase = new SearchPhrase(phrase);
                        // Phrases that SearchPhrase reports as IsNull are dropped.
                        if (!searchPhrase.IsNull)
                            this.Add(searchPhrase);
                    }
                    // Pick out the rest
                    parsableSearchString = parsableSearchString.Trim();
                    if (parsableSearchString.Length > 0)
                    {
                        // Only the space character separates words; consecutive spaces give empty
                        // pieces, which the trim check skips.
                        if (parsableSearchString.IndexOf(' ') > -1)
                        {
                            var phrases = parsableSearchString.Split(' ');
                            foreach (var phrase in phrases)
                            {
                                if (phrase != null && phrase.Trim().Length > 0)
                                {
                                    var searchPhrase = new SearchPhrase(phrase.Trim());
                                    if (!searchPhrase.IsNull)
                                        Add(searchPhrase);
                                }
                            }
                        }
                        else
                        {
                            var searchPhrase = new SearchPhrase(parsableSearchString);
                            if (!searchPhrase.IsNull)
                                Add(searchPhrase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zero quotes returns false, so the extraction loop is not entered.
        /// </summary>
        private bool ContainsEvenQuotes(string that)
        {
            int count = 0;
            for (int i = 0; i < that.Length; ++i)
            {
                if (that[i] == '"')
                    count += 1;
            }
            return count > 0  && count % 2 == 0;
        }

        /// <summary>
        /// Adds the specified search phrase.
        /// </summary>
        /// <param name="searchPhrase">The search phrase.</param>
		public int Add(SearchPhrase searchPhrase)
		{
			return List.Add(searchPhrase);
		}

        /// <summary>
        /// Removes the specified searchPhrase.
        /// </summary>
        /// <param name="searchPhrase">The searchPhrase.</param>
		public void Remove(SearchPhrase searchPhrase)
		{
			List.Remove(searchPhrase);
		}

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <param name="searchPhrase">The searchPhrase.</param>
		public int GetIndex(SearchPhrase searchPhrase)
		{
			for(int i = 0;i < Count; i++)
			{
				if (this[i] == searchPhrase)
					return i;
			}
			return -1;
		}

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="searchPhrase">The searchPhrase.</param>
		public void Insert(int index, SearchPhrase searchPhrase)
		{
			List.Insert(index, searchPhrase);
		}

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        public override string ToString()
        {
            return "SearchPhraseList with " + Count + " phrases." + Environment.NewLine + Join(Environment.NewLine);
        }

        /// <summary>
        /// The delimiter is appended after every item, including the last, so the result ends with
        /// it; an empty list gives an empty string.
        /// </summary>
        public string Join(string delimiter)
		{
			var _text = new StringBuilder();

			foreach (SearchPhrase _s in this)
				_text.Append(_s.ToString() + delimiter);

			return _text.ToString();
		}

		/// <summary>
		/// CollectionBase calls OnValidate before these hooks, and a null value fails every is
		/// check, so nulls and other types are rejected with ArgumentException.
		/// </summary>
		protected override void OnInsert(int index, object value)
		{
			if (!(value is SearchPhrase))
				throw new ArgumentException("value must be of type SearchPhrase.", "value");
		}

		protected override void OnRemove(int index, object value)
		{
			if (!(value is SearchPhrase))
				throw new ArgumentException("value must be of type SearchPhrase.", "value");
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (!(newValue is SearchPhrase))
				throw new ArgumentException("newValue must be of type SearchPhrase.", "newValue");
		}

		protected override void OnValidate(object value)
		{
			if (!(value is SearchPhrase))
				throw new ArgumentException("value must be of type SearchPhrase.");
		}
	}
}
